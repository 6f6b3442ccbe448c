// Stand-in for EZ GUI's UIListItemContainer: the base a list entry (CreditsContainer) extends; it sets nothing up itself here.
using UnityEngine;

public class UIListItemContainer : MonoBehaviour
{
	protected virtual void Awake()
	{
	}

	public virtual void Start()
	{
	}
}
