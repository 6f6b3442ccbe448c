/*
 * Splits an integer total into randomly placed chunks across segments, then answers prefix-sum
 * queries over the result by fraction of the segment range.
 */
using UnityEngine;
using System;

public class RandomDistribution
{
	public class DistributionData{
		private int[] data;
		public DistributionData( int[] inData )
		{
			data = inData;
		}
		
		/// <summary>
		/// Sums segments 0 through round((length-1)*percent): for data {2,5,3} at 0.5 the cutoff is
		/// 1, giving 7. A percent at or below zero returns 0.
		/// </summary>
		public int GetValueUpToPercent( float percent )
		{
			int val = 0;
			if( data==null || data.Length==0 || percent <= 0.0f )
			{
				return val;
			}
			
			percent = Mathf.Clamp01( percent );				
			int cutoff = Mathf.RoundToInt( (data.Length-1) * percent );
			for(int i=cutoff; i >= 0; --i)
			{
				val += data[i];
			}
			return val;
		}
		public int GetValueDifference( float percentMin, float percentMax )
		{
			return GetValueUpToPercent(percentMax) - GetValueUpToPercent(percentMin);
		}
	}
	
	/// <summary>
	/// Each pass adds total/numSegments (at least 1) to a random segment and trims the last pass.
	/// For example, 10 over 3 segments adds 3, 3, 3 and then 1, so the sum is kept but some
	/// segments may stay 0.
	/// </summary>
	public static DistributionData Distribute( int distributedAmount, int numSegments )
	{
		if( numSegments <= 0 || distributedAmount <= 0 )
		{
			return new DistributionData(null);
		}
		
		int amountPerPass = distributedAmount / numSegments;
		amountPerPass = Mathf.Max( 1, amountPerPass );
		int[] distributedSet = new int[numSegments];
		
		int index = 0;
		while( distributedAmount > 0)
		{
			index = UnityEngine.Random.Range( 0, numSegments );
			
			distributedAmount -= amountPerPass;
			if( distributedAmount < 0 )
			{
				amountPerPass += distributedAmount;
			}
			distributedSet[index] += amountPerPass;
		}
		
		return new DistributionData(distributedSet);
	}
}
