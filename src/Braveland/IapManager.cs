/*
 * Exposes in-app purchase calls on a global singleton. As shown, CanMakePayments is always false,
 * and the request, purchase and restore methods change no state and invoke no callback.
 */
using UnityEngine;

namespace Braveland
{
	using System;
	
	public class IapManager: GlobalSingletonBehaviour<IapManager>
	{
		public bool CanMakePayments { get { return false; } }
		
		protected override void DoAwake()
		{
		}
		
		public void RequestProducts(Action<IapProduct[]> callback, params string[] ids)
		{
            if (callback == null || ids == null || ids.Length == 0)
                return;
            
		}
		
		public void Purchase(string productId)
		{
		}
		
		public void RestorePurchases()
		{
		}
	}
}
