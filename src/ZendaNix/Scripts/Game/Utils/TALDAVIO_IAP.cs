/*
 * Bundles one purchase's product with its success and failure callbacks.
 */
using System;
using UnityEngine.Purchasing;

namespace VALBEVIK
{
    class PurchaseOperation
    {
        public Action<Product> onComplete;
        public Action<Product, String, String> onFailure;
        public Product product;
    }

}
