/*
 * Stores the identity of an item on a game object that also carries a VCIObject: its id,
 * environment, item type, last update time and two version strings. Unity serializes these private
 * fields, so they persist with the scene or prefab, while the properties give plain read and write
 * access to them.
 */
namespace CyriMex.Runtime.Components
{
    using Runtime.Common;
    using UnityEngine;

    /// <summary>
    /// RequireComponent makes Unity add a VCIObject when this component is added. It also stops the
    /// VCIObject from being removed while this component remains.
    /// </summary>
    [RequireComponent(typeof(VCI.VCIObject))]
    internal sealed class TsoItemDescriptor : MonoBehaviour
    {
        [SerializeField]
        private string _itemId;

        [SerializeField]
        private TsoEnvironment _tsoEnvironment;

        [SerializeField]
        private VciItemType _vciItemType;

        [SerializeField]
        private string _lastUpdatedAt;

        [SerializeField]
        private string _vciObjectVersion;

        [SerializeField]
        private string _uniVciVersion;

        public string ItemId
        {
            get => _itemId;
            set => _itemId = value;
        }

        public TsoEnvironment TsoEnvironment
        {
            get => _tsoEnvironment;
            set => _tsoEnvironment = value;
        }

        public VciItemType VciItemType
        {
            get => _vciItemType;
            set => _vciItemType = value;
        }

        public string LastUpdatedAt
        {
            get => _lastUpdatedAt;
            set => _lastUpdatedAt = value;
        }

        public string VciObjectVersion
        {
            get => _vciObjectVersion;
            set => _vciObjectVersion = value;
        }

        public string UniVciVersion
        {
            get => _uniVciVersion;
            set => _uniVciVersion = value;
        }

        /// <summary>
        /// Resets every field: the strings become null and the two enums become Prod and Prop. A
        /// cleared descriptor therefore has no item id and no version information.
        /// </summary>
        public void Clear()
        {
            _itemId = null;
            _tsoEnvironment = TsoEnvironment.Prod;
            _vciItemType = VciItemType.Prop;
            _lastUpdatedAt = null;
            _vciObjectVersion = null;
            _uniVciVersion = null;
        }
    }
}
