// Stand-in for the VCI SDK's VCIObject component: the item's meta data and its scripts.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VCI
{
    public class VCIObject : MonoBehaviour
    {
        public VCIMeta Meta = new VCIMeta();

        public List<VCIScript> Scripts = new List<VCIScript>();
    }

    [Serializable]
    public class VCIMeta
    {
        public string title;
        public string version;
        public string author;
    }

    [Serializable]
    public class VCIScript
    {
        public string name;
        public TextAsset textAsset;
        public string source;
    }
}
