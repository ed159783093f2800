/*
 * Pairs a runtime Type with an OccGenericType, which is UNDEFINED when omitted, as a read-only
 * value that two instances can be compared on.
 */
using System;
using Autodesk.Electrical.Database;

namespace Autodesk.Electrical.Mechatronics
{
    internal struct ComponentTypes: IEquatable<ComponentTypes> {
        private Type _occType;
        private OccGenericType _occGenType;

        public Type OccType {
            get {
                return _occType;
            }
        }

        public OccGenericType OccGenType {
            get {
                    return _occGenType;
            }
        }

        public ComponentTypes(Type occType, OccGenericType occGenType = OccGenericType.UNDEFINED) {
            _occType = occType;
            _occGenType = occGenType;
        }

        /// <summary>
        /// Type values compare by reference through ==, so two pairs match only when they name the
        /// same runtime type and the same generic type.
        /// </summary>
        public bool Equals(ComponentTypes newCompType) {
            return newCompType.OccType == OccType && newCompType.OccGenType == OccGenType;
        }
    }
}
