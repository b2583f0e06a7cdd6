/*
 * Shows this object only if the sale system reports active discounts when Start runs; it is not
 * checked again.
 */
using UnityEngine;

namespace UI
{
    public class SalesIndicator : MonoBehaviour
    {
        [SerializeField] private CarSaleSystem saleSystem;

        private void Start() => gameObject.SetActive(saleSystem.DiscountsAreActive);
    }
}
