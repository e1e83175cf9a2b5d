/*
 * Serializable entry pairing a Unity IAP product type and key with coin and real-money prices.
 */
using UnityEngine;
using System;
using UnityEngine.Purchasing;

namespace Social.Purchase
{
    [Serializable]
    public class Product
    {
        public ProductType type;
        public string key;
        public int coinsPrice;
        public float realPrice;
    }
}
