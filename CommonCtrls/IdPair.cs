using System;

namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// This structure is used for identity an element in both local site and peer site.
    /// </summary>
    public struct IdPair
    {
        /// <summary>
        /// Local element Id
        /// </summary>
        private UIntPtr _localId;

        /// <summary>
        /// Peer element Id
        /// </summary>
        private UIntPtr _peerId;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="localId">Local element Id</param>
        /// <param name="peerId">Peer element Id</param>
        public IdPair(UIntPtr localId, UIntPtr peerId)
        {
            // Neither id can be changed after construction. As a dictionary key, a pair compares
            // by both field values, and default(IdPair) holds zero for both ids.
            _localId = localId;
            _peerId = peerId;
        }

        /// <summary>
        /// Local element Id
        /// </summary>
        public UIntPtr LocalId
        {
            get
            {
                return _localId;
            }
        }

        /// <summary>
        /// Peer element Id
        /// </summary>
        public UIntPtr PeerId
        {
            get
            {
                return _peerId;
            }
        }
    }
}
