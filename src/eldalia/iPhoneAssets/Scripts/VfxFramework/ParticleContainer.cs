/*
 * Pools instances of one particle prefab. Setup must run first: it makes the empty store and
 * records the prefab's local position and rotation. RestockWarehouse fills the store up to
 * warehouseSize, RequestParticle hands out the last stored instance active and playing, and
 * RestockParticle takes one back. Instances are made and returned stowed: inactive, parented under
 * the container object.
 */
using UnityEngine;
using System;

// Warehouse of ready made instances of one particle prefab, handed out and taken back by ParticleEffectFactoryInterface.
[Serializable]
public class ParticleContainer
{
	public string particleName;
	public GameObject particlePrefab;
	public int warehouseSize = 1;

	public Vector3 OrriginalLocalPosition { get; private set; }
	public Quaternion OrriginalLocalRotation { get; private set; }

	private GameObject containerObject;
	private MTools.MArray<ParticleInstance> warehouse;

	public void Setup( GameObject obj )
	{
		containerObject = obj;
		warehouse = new MTools.MArray<ParticleInstance>( warehouseSize );
		OrriginalLocalPosition = particlePrefab.transform.localPosition;
		OrriginalLocalRotation = particlePrefab.transform.localRotation;
	}

	public void RestockWarehouse()
	{
		while( warehouse.count() < warehouseSize )
		{
			warehouse.addObject( CreateParticle() );
		}
	}

	public ParticleInstance RequestParticle()
	{
		ParticleInstance pi;
		int count = warehouse.count();
		if( count > 0 )
		{
			pi = warehouse[ count - 1 ];
			warehouse.removeObjectAtIndex( count - 1 );
		}
		else
		{
			// With an empty store a new instance is made, so returning it later can leave more
			// than warehouseSize stored, since nothing trims the store.
			pi = CreateParticle();
		}

		pi.gameObject.SetActiveRecursively( true );
		pi.Play();
		return pi;
	}

	public void RestockParticle( ParticleInstance pi )
	{
		Stow( pi );
		warehouse.addObject( pi );
	}

	private ParticleInstance CreateParticle()
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate( particlePrefab );
		go.name = particleName;
		ParticleInstance pi = go.GetComponent<ParticleInstance>();
		if( pi == null )
		{
			pi = go.AddComponent<ParticleInstance>();
		}
		pi.SetupParticle( this, go );
		Stow( pi );
		return pi;
	}

	// Put away inactive under the container object, back in its original state.
	private void Stow( ParticleInstance pi )
	{
		pi.gameObject.SetActiveRecursively( false );
		pi.transform.parent = containerObject.transform;
		pi.Reset();
	}
}
