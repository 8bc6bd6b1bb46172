using System.Collections.Generic;
using System.Threading;
using WelbeLio.StateManager;

namespace WelbeLio.App
{
    /// <summary>
    /// The process-wide locks: each LockType has at most one owner, and the MEF container is
    /// claimed by one plug-in load at a time.
    /// </summary>
    public class StateManagerService
    {
        private readonly Dictionary<LockType, object> owners = new Dictionary<LockType, object>();
        private readonly ManualResetEvent mefContainerLock = new ManualResetEvent(true);
        private object mefContainerOwner;

        /// <summary>
        /// Takes the lock for the owner; false when another owner holds it.
        /// </summary>
        public bool RequestLock(object owner, LockType type)
        {
            lock (this.owners)
            {
                object current;
                if (this.owners.TryGetValue(type, out current) && !ReferenceEquals(current, owner))
                {
                    return false;
                }
                this.owners[type] = owner;
                return true;
            }
        }

        public bool IsLocked(LockType type)
        {
            lock (this.owners)
            {
                return this.owners.ContainsKey(type);
            }
        }

        public void ReleaseLock(LockType type)
        {
            lock (this.owners)
            {
                this.owners.Remove(type);
            }
        }

        /// <summary>
        /// Signalled while no one holds the MEF container.
        /// </summary>
        public WaitHandle MEFContainerLock
        {
            get { return this.mefContainerLock; }
        }

        /// <summary>
        /// Claims the MEF container for the owner; false while another owner holds it. A null
        /// owner releases it.
        /// </summary>
        public bool LockMEFContainer(object owner)
        {
            lock (this.mefContainerLock)
            {
                if (owner == null)
                {
                    this.mefContainerOwner = null;
                    this.mefContainerLock.Set();
                    return true;
                }
                if (this.mefContainerOwner != null && !ReferenceEquals(this.mefContainerOwner, owner))
                {
                    return false;
                }
                this.mefContainerOwner = owner;
                this.mefContainerLock.Reset();
                return true;
            }
        }
    }
}
