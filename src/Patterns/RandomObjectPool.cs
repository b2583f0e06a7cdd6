/*
 * Provides a generic pool filled with instances drawn at random from weighted prefabs. Awake first
 * computes the total weight and gives each entry a cumulative [bottom, upper] interval; these must
 * exist before any instance is made. It then creates `amount` inactive instances under a new
 * parent object. GetPooledObject activates the first inactive instance and, when growth is
 * allowed, adds one random instance if none is free. ReturnToPool deactivates an instance and
 * reparents it. Instances are keyed by GetHashCode, and RandomPooledObject holds one prefab with
 * its weight and interval.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Patterns
{
    public abstract class RandomObjectPool<T> : MonoBehaviour where T : MonoBehaviour
    {
        [SerializeField] private int amount;
        /// <summary>
        /// Weights are relative and need not sum to 1: weights 1 and 3 give intervals [0,1] and
        /// [1,4] with a total of 4, so the second prefab is drawn about three times in four.
        /// </summary>
        [SerializeField] private List<RandomPooledObject> pooledObjects;
        [SerializeField] private bool willGrow;
        private Transform pooledObjectsParentTransform;

        private Dictionary<int, T> instPooledObjects = new Dictionary<int, T>();
        private float summChance;

        private void Awake()
        {
            CalculateRandomValues();
            InstInitialObjects();
        }

        private void CalculateRandomValues()
        {
            CalculateSummChance();
            CalculateObjectChanceBorders();
        }

        private void CalculateSummChance()
        {
            summChance = 0;
            foreach (var prefabAndChance in pooledObjects)
                summChance += prefabAndChance.Probability;
        }

        private void CalculateObjectChanceBorders()
        {
            var currentBottomLine = 0f;
            var currentUpperLine = 0f;
            
            foreach (var prefabAndChance in pooledObjects)
            {
                // Each entry's interval starts where the previous one ended, so the intervals tile
                // 0 to summChance in list order.
                prefabAndChance.BottomLine = currentBottomLine;
                currentUpperLine += prefabAndChance.Probability;
                prefabAndChance.UpperLine = currentUpperLine;
                currentBottomLine = currentUpperLine;
            }
        }

        private void InstInitialObjects()
        {
            // The parent is created as a new root object named PoolParentOf_RandomObjects.
            pooledObjectsParentTransform = new GameObject("PoolParentOf_RandomObjects").transform;
            for (int i = 0; i < amount; i++)
                InstPooledObject();
        }

        public T GetPooledObject()
        {
            // Returns the first inactive instance in dictionary enumeration order; entries whose
            // objects were destroyed elsewhere read as null and are skipped.
            foreach (var pto in instPooledObjects.Values)
            {
                if (pto != null && !pto.gameObject.activeInHierarchy)
                {
                    pto.gameObject.SetActive(true);
                    return pto;
                }
            }

            // The new instance is inactive, so the recursive call always finds a free object;
            // without growth, a pool with everything in use returns null.
            if (willGrow)
            {
                InstPooledObject();
                return GetPooledObject();
            }
            return null;
        }
        public bool ReturnToPool(T po)
        {
            // Only objects created by this pool are found by their hash code; any other object is
            // left untouched and false is returned.
            var poId = po.GetHashCode();
            
            if(instPooledObjects.ContainsKey(poId))
            {
                var pto = instPooledObjects[poId];
                pto.gameObject.SetActive(false);
                pto.transform.SetParent(pooledObjectsParentTransform);
                return true;
            }
            return false;
        }

        private T InstPooledObject()
        {
            // The chosen prefab is cast to T, so a prefab component that is not a T throws
            // InvalidCastException here.
            var inst = Instantiate(GetRandomPooledObject(),
                pooledObjectsParentTransform);
            inst.gameObject.SetActive(false);
            // Dictionary.Add throws if an instance with the same hash code is already stored.
            instPooledObjects.Add(inst.GetHashCode(), inst);
            return inst;
        }
        
        private T GetRandomPooledObject()
        {
            // Random.Range with floats can return both ends. A roll on a shared border goes to the
            // earlier entry, because entries are checked in list order. An empty list gives a roll
            // of 0 with no entry to match, so the exception below is thrown.
            var result = UnityEngine.Random.Range(0, summChance);
            foreach (var prefabAndChance in pooledObjects)
            {
                if (result >= prefabAndChance.BottomLine && result <= prefabAndChance.UpperLine)
                    return (T) prefabAndChance.Prefab;
            }
            throw new Exception("Error in calculating the odds of objects!");
        }

        public void DestroyPool()
        {
            // Destroys the parent and then each instance, which also reaches instances reparented
            // elsewhere while active.
            if(pooledObjectsParentTransform.gameObject != null)
                Destroy(pooledObjectsParentTransform.gameObject);

            foreach (var instObj in instPooledObjects)
            {
                if(instObj.Value != null)
                    Destroy(instObj.Value.gameObject);
            }
        }
    }

    [Serializable]
    public class RandomPooledObject
    {
        [SerializeField] private float probability;
        [SerializeField] private MonoBehaviour prefab;

        /// <summary>
        /// Index 0 holds the bottom line and index 1 the upper line; both are set by the pool at
        /// runtime and are not serialized.
        /// </summary>
        private float[] scopes = new float[2];

        public float Probability => probability;
        public MonoBehaviour Prefab => prefab;
        public float BottomLine
        {
            get => scopes[0];
            set => scopes[0] = value;
        }

        public float UpperLine
        {
            get => scopes[1];
            set => scopes[1] = value;
        }
    }
}
