/*
 * Carries the before and after values of a change to ChangeEventHandler subscribers; Channel
 * raises it for topic changes, and UserInfo for nickname, state, focus and image changes.
 */
namespace ChatLibrary
{
    using System;

    public class ChangeEventArgs : EventArgs
    {
        private object m_objOld;
        private object m_objNew;

        public object OldObject
        {
            get
            {
                return this.m_objOld;
            }
            set
            {
                this.m_objOld = value;
            }
        }

        public object NewObject
        {
            get
            {
                return this.m_objNew;
            }
            set
            {
                this.m_objNew = value;
            }
        }
    }
}
