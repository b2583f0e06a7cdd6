// Stand-in for the store plug-in (in-app purchases): no store is reached, so every purchase answers
// unpaid; only a test's own call may set paid. Not the real store.
namespace UnityEngine.Purchasing
{
    public static class Store
    {
        public static bool paid;

        public static bool Purchase(string product)
        {
            if (!paid)
                Debug.Log("purchase of " + product + " refused: unpaid");
            return paid;
        }
    }
}
