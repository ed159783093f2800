using System;
using System.Collections.ObjectModel;

namespace Autodesk.Mechatronics.Core
{
    public class Design
    {
        public Collection<T> GetWires<T>(CompositeElementId id, bool peerSide) where T : Connector { throw new NotImplementedException(); }
        public DateTime GetLastSynchronizedTime() { throw new NotImplementedException(); }
        public void SetTempNativeLastSynchronizedTime(DateTime time) { throw new NotImplementedException(); }
        public Collection<Component> GetComponents() { throw new NotImplementedException(); }
    }
}
