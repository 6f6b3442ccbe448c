/*
 * Component data for an asset bundle: its BundleType load mode, its list of assets, a list of
 * StateMachine.MemoryMode values, and string tag constants for low, medium and high memory and for
 * no-load.
 */
using UnityEngine;
using System.Collections.Generic;

public class AssetBundleBase : MonoBehaviour
{
	public enum BundleType
	{
		eNormal,
		eHotSwap,
		eInstantiate,
		eNoLoad
	}
	
	public const string kLowMemTag 		= "_Low";
	public const string kMedMemTag 		= "";
	public const string kHighMemTag		= "_High";
	public const string kNoLoadTag		= "_NoLoad_";
	
	public BundleType							bundleType 		= BundleType.eNormal;
	public List<Object> 						assets 			= new List<Object>();
	public List<StateMachine.MemoryMode>		assetMemoryTypes 	= new List<StateMachine.MemoryMode>();
}
