/*
 * Recycles prefab instances. Each configured pool pre-creates inactive copies parented under the
 * handler, and Instantiate hands one out positioned and activated. Pools are keyed by the prefab's
 * instance ID, so lookups need the same prefab asset that was configured. Unknown prefabs fall
 * back to plain instantiation. Awake must run first, because it sets the static instance and
 * builds the dictionary that every other method uses.
 */
using UnityEngine;
using System.Collections.Generic;

public class InstancePoolHandler : MonoBehaviour {

    public PrefabPool[] pool;
    Dictionary<int, PrefabPool> poolDictionary;

    [System.Serializable]
    public class PrefabPool {
        public GameObject prefab;
        public int numberOfInstances;

        List<GameObject> _pool = new List<GameObject>();

        /// <summary>
        /// Takes the oldest stored copy. When the pool is empty, it refills up to numberOfInstances
        /// and retries. If numberOfInstances is zero or less, nothing is created and it returns
        /// null.
        /// </summary>
        public GameObject GetPoolInstance () {
            if(_pool.Count > 0) {
                GameObject result = _pool[0];

                _pool.RemoveAt(0);

                return result;
            }


            RefillPool(); //pool is empty. so lets get some more
            
            if(_pool.Count > 0) { return GetPoolInstance(); }

            return null;
        }

        public void RefillPool () {
            // Creates only the shortfall: with 10 wanted and 3 stored, it makes 7. Parenting needs
            // the static instance to be set already.
            int instancesToCreate = numberOfInstances - _pool.Count;

            for (int i = 0; i < instancesToCreate; i++) {
                GameObject o = UnityEngine.Object.Instantiate<GameObject>(prefab);

                o.SetActive(false);
                _pool.Add(o);

                o.transform.parent = InstancePoolHandler.instance.transform;
            }
        }


    }


    void Awake () {
        poolDictionary = new Dictionary<int, PrefabPool>();

        Debug.Log("pool exists", this);

        InstancePoolHandler.instance = this;

        foreach (PrefabPool p in this.pool) {
            // A prefab listed twice makes Add throw.
            poolDictionary.Add(p.prefab.GetInstanceID(), p);
        }

        if(refillPoolsAtStart) {
            RefillPools();
        }
    }

	public void RefillPools () {
        foreach(PrefabPool p in poolDictionary.Values) {
            p.RefillPool();
        }
    }

    void RefillPool (GameObject prefab) {
        if (poolDictionary.ContainsKey(prefab.GetInstanceID())) {
            poolDictionary[prefab.GetInstanceID()].RefillPool();
        }
        else {
            Debug.LogError(prefab.name + " not existing in pool");
        }
    }



    public GameObject Instantiate(GameObject prefab) {
        return Instantiate(prefab, Vector3.zero, Quaternion.identity);
    }

    public GameObject Instantiate (GameObject prefab, Vector3 pos, Quaternion rot) {
        if(!poolDictionary.ContainsKey(prefab.GetInstanceID())) {
            Utility.LogWarning(prefab.name + " not existing in pool dictionary. Instantiating", prefab);
            return UnityEngine.Object.Instantiate(prefab, pos, rot);
        }

        GameObject result = poolDictionary[prefab.GetInstanceID()].GetPoolInstance();

        result.transform.position = pos;
        result.transform.rotation = rot;

        // Activation comes last, so the object is already at pos and rot when it becomes active.
        result.SetActive(true);

        return result;
    }



    public static InstancePoolHandler instance;

    public bool refillPoolsAtStart = true;
}
