/*
 * Inspector entry for one store product: its id, its product type, and the completion work run
 * after a purchase or a restore.
 */
using System;
using UnityEngine.Purchasing;

namespace Util.Purchasing
{
    [Serializable]
	public class PurchaseProduct
	{
		[UnityEngine.SerializeField]
        private string _PurchaseProductId;
        [UnityEngine.SerializeField]
		private ProductType _ProductType;
		[UnityEngine.SerializeField]
		private string TargetFullName;
		
		
		public string PurchaseProductId => _PurchaseProductId;
		public ProductType ProductType => _ProductType;
    
        public Action _OnCompletePurchase { get; set; }

        public void OnCompletePurchase()
		{
			// TargetFullName must name a type that Type.GetType resolves and that has a public
			// static parameterless OnCompletePurchase; that method runs before the
			// _OnCompletePurchase delegate.
			if ( ! string.IsNullOrEmpty(TargetFullName) )
			{
				var method = Delegate.CreateDelegate(
					typeof(Action),
                    Type.GetType(TargetFullName)
						.GetMethod("OnCompletePurchase")
				);
				((Action)method).Invoke();
			}
			_OnCompletePurchase?.Invoke();
		}
	}
}
