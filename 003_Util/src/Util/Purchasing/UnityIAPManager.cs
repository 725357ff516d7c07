/*
 * Connects the inspector's PurchaseProducts to Unity IAP as a singleton IStoreListener. Initialize
 * registers the products and starts UnityPurchasing, and the store then calls OnInitialized, which
 * keeps the controller and runs a restore. Purchase and restore run as coroutines that first wait
 * in WaitInitialized until the controller is available. The store reports each purchase through
 * ProcessPurchase, which runs the matching product's completion, while failures and timeouts reach
 * _OnPurchaseFailed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using Object = UnityEngine.Object;

namespace Util.Purchasing
{
    public class UnityIAPManager: Singleton.SingletonMonoBehaviour<UnityIAPManager>, IStoreListener
    {
        [Tooltip("課金アイテム")]
        public PurchaseProduct[] PurchaseProducts;

        private IStoreController StoreController;
        private IExtensionProvider StoreExtensionProvider;
        [SerializeField]
        [Tooltip("初期化待ち時間(秒) 0未満なら無制限")]
        private int WaitTime = -1;
    
        public Action _OnPurchaseFailed { get; set; }
        /// <summary>
        /// True once OnInitialized has stored both the controller and the extension provider.
        /// </summary>
        public bool IsInitialized => StoreController != null && StoreExtensionProvider != null;
        protected override void Initialize()
        {
            base.Initialize();
            if ( ! IsInitialized )
			{
				var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
				// Only the three listed product types are registered; any other ProductType value
				// is skipped.
				foreach (var product in PurchaseProducts)
				{
					switch (product.ProductType)
					{
						case ProductType.Consumable:
						case ProductType.NonConsumable:
						case ProductType.Subscription:
							builder.AddProduct(product.PurchaseProductId, product.ProductType);
							break;
					}
				}
				// Results arrive later, in OnInitialized or OnInitializeFailed.
				UnityPurchasing.Initialize(this, builder);
            }
        }

        private IEnumerator WaitInitialized()
        {
            int count = 0;

            // Polls once a second. With WaitTime 3 it checks at counts 0, 1 and 2, waiting a
            // second after each, and gives up at count 3, about three seconds in; a negative
            // WaitTime waits without limit.
            while (!IsInitialized)
            {
                if ( 0 <= WaitTime && WaitTime <= count )
                {
                    UnityEngine.Debug.LogWarning( "タイムアウト"  );
                    _OnPurchaseFailed?.Invoke();
                    // The last yielded value, false here and true below, is what PurchaseAsync
                    // reads from Current.
                    yield return false;
                    yield break;
                }

                yield return new WaitForSeconds( 1 );
                count++;
            }
            yield return true;
        }

        public void Purchase( int index )
        {
            StartCoroutine( PurchaseAsync( index ) );
        }

        public void Purchase( string purchaseProductId)
        {
            // Looks up the first entry with an equal id and buys it by index; an unknown id is
            // only logged.
            for ( int index = 0; index < PurchaseProducts.Length; index++ )
            {
                if ( PurchaseProducts[index].PurchaseProductId.Equals( purchaseProductId ) )
                {
                    Purchase(index);
                    return;
                }
            }
            UnityEngine.Debug.LogError( $"該当なし : {purchaseProductId}");
        }
        
        private IEnumerator PurchaseAsync( int index )
        {
            var waitInitialized = WaitInitialized();
            // Yielding the enumerator runs it as a nested coroutine, so execution resumes only
            // after it ends.
            yield return waitInitialized;
            if ( waitInitialized.Current is bool cur 
                 && cur )
            {
                Product product = StoreController.products.WithID( PurchaseProducts[index].PurchaseProductId );

				// Only a product that the store knows and marks available goes to
				// InitiatePurchase; the outcome arrives later in ProcessPurchase or
				// OnPurchaseFailed.
				if (product != null && product.availableToPurchase)
				{
					UnityEngine.Debug.Log($"購入処理開始 : {product.definition.id}");
					StoreController.InitiatePurchase(product);
				}
				else
				{
					UnityEngine.Debug.LogError($"購入失敗 : {product?.definition.id ?? PurchaseProducts[index].PurchaseProductId}");
                }
            }
        }

        public void RestorePurchases()
        {
            StartCoroutine( RestorePurchasesAsync() );
        }

        private IEnumerator RestorePurchasesAsync()
        {
            UnityEngine.Debug.Log("課金復元");
            var waitInitialized = WaitInitialized();
            yield return waitInitialized;
            
            for ( int i = 0; i < PurchaseProducts.Length; i++ )
            {
                // Configured products and store products are paired by index in products.all, and
                // consumables are skipped, so only non-consumables with a receipt rerun their
                // completion.
                if ( PurchaseProducts[i].ProductType != ProductType.Consumable 
                     && StoreController.products.all[i].hasReceipt )
                {
                    PurchaseProducts[i].OnCompletePurchase();
                }
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            UnityEngine.Debug.Log( "課金処理の初期化成功" );
            this.StoreController = controller;
            this.StoreExtensionProvider = extensions;
            // Restoring right after initialization reapplies owned non-consumables each time the
            // store initializes.
            RestorePurchases();
        }
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            UnityEngine.Debug.LogError( $"課金処理の初期化失敗 : {error}" );
        }
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // Complete is returned whether or not the id matches a configured product, so the
            // store treats the transaction as finished in both cases.
            foreach ( var purchaseProduct in PurchaseProducts )
            {
                if ( args.purchasedProduct.definition.id.Equals( purchaseProduct.PurchaseProductId ))
                {
                    purchaseProduct.OnCompletePurchase();
                    return PurchaseProcessingResult.Complete;
                }
            }
            UnityEngine.Debug.LogError( $"購入処理失敗　設定されていないid : {args.purchasedProduct.definition.id}"  );
            return PurchaseProcessingResult.Complete;
        }
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // Store failures and initialization timeouts share the same _OnPurchaseFailed
            // callback.
            _OnPurchaseFailed?.Invoke();
            UnityEngine.Debug.LogError( $"購入処理失敗 : {product.definition.storeSpecificId}, 原因 : {failureReason}" );
        }
    }
}
