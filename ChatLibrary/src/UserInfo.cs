/*
 * Models chat users and collections of them. UserInfo holds a nickname, endpoint, state, focus,
 * image and tag, counts two users as equal when their endpoints are equal, and raises change
 * events from its setters. The events are kept out of serialization, so handlers never travel with
 * a serialized user. UserInfoCollection stores UserInfo objects and merges a repeat into the
 * stored instance. UserCollection stores bare IPEndPoints and replaces a repeat, so each holds at
 * most one entry per endpoint when filled only through Update.
 */
namespace ChatLibrary
{
    using System;
    using System.Drawing;
    using System.Net;

    [Serializable]
    public class UserInfo : ICloneable
    {
        /// <summary>
        /// The field: target puts NonSerialized on the event's backing delegate field, since the
        /// event itself cannot take that attribute.
        /// </summary>
        [field: NonSerialized]
        public event ChatLibrary.ChangeEventHandler NickChange;

        [field: NonSerialized]
        public event ChatLibrary.ChangeEventHandler StateChange;

        [field: NonSerialized]
        public event ChatLibrary.ChangeEventHandler ImageChange;

        [field: NonSerialized]
        public event ChatLibrary.ChangeEventHandler FocusChange;

        private string m_strNickName;
        private IPEndPoint m_ipeEndPoint;
        private UserState m_eState;
        private UserFocus m_eFocus;

        private Image m_imageUser;

        private object m_objTag;

        public UserInfo()
        {
        }

        /// <summary>
        /// Focus starts at its enum default and Image at null. No change event fires, because the
        /// fields are set directly.
        /// </summary>
        public UserInfo(string strNickName, IPEndPoint ipeEndPoint, UserState eState)
        {
            this.m_strNickName = strNickName;
            this.m_ipeEndPoint = ipeEndPoint;
            this.m_eState = eState;
        }

        public override string ToString()
        {
            return this.m_strNickName;
        }

        /// <summary>
        /// Equality rests on the endpoint alone, so differences in nickname or state do not matter.
        /// IPEndPoint equality compares address and port, and only the exact UserInfo type matches.
        /// </summary>
        public override bool Equals(object @object)
        {
            if (@object.GetType() == typeof(UserInfo))
            {
                return this.EndPoint.Equals(((UserInfo) @object).EndPoint);
            }
            return false;
        }

        /// <summary>
        /// Produces a new endpoint and a cloned image rather than shared references. Focus, Tag and
        /// event handlers are not copied. A null endpoint throws here; a missing image stays missing.
        /// </summary>
        public virtual object Clone()
        {
            UserInfo objThis;

            objThis = new UserInfo();

            objThis.NickName = NickName;
            objThis.State = State;
            objThis.EndPoint = new IPEndPoint(EndPoint.Address, EndPoint.Port);
            objThis.Image = Image == null ? null : (Image)Image.Clone();

            return objThis;
        }

        /// <summary>
        /// Merges another copy of the same user into this one through the properties, so their
        /// change events fire as each setter decides.
        /// </summary>
        public void Update(UserInfo uUser)
        {
            // EndPoint is not copied: UserInfoCollection.Update calls this only on a stored user
            // whose endpoint already equals uUser's.
            NickName = uUser.NickName;
            State = uUser.State;
            Focus = uUser.Focus;
            // Image is assigned even when unchanged, so ImageChange fires on every Update that has
            // subscribers.
            Image = uUser.Image;
        }

        public string NickName
        {
            get
            {
                return this.m_strNickName;
            }
            set
            {
                string strOld;

                strOld = this.m_strNickName;
                this.m_strNickName = value;

                // Fires only when the new nickname differs from the old one. Going from unset to a
                // name fires with OldObject null.
                if (!NickName.Equals(strOld) && (this.NickChange != null))
                {
                    this.NickChange(this, new ChangeEventArgs { OldObject = strOld, NewObject = value });
                }
            }
        }

        public UserState State
        {
            get
            {
                return this.m_eState;
            }
            set
            {
                UserState eOld = this.m_eState;

                this.m_eState = value;

                // Assigning the same state raises nothing.
                if ((eOld != value) && (this.StateChange != null))
                {
                    this.StateChange(this, new ChangeEventArgs { OldObject = eOld, NewObject = this.m_eState });
                }
            }
        }

        public UserFocus Focus
        {
            get
            {
                return this.m_eFocus;
            }
            set
            {
                UserFocus eOld;

                eOld = this.m_eFocus;
                this.m_eFocus = value;

                // Same rule as State: only a different focus raises FocusChange.
                if ((eOld != value) && (this.FocusChange != null))
                {
                    this.FocusChange(this, new ChangeEventArgs { OldObject = eOld, NewObject = this.m_eFocus });
                }
            }
        }

        /// <summary>
        /// Changing the endpoint changes this user's identity for Equals and for both collections.
        /// </summary>
        public IPEndPoint EndPoint
        {
            get
            {
                return this.m_ipeEndPoint;
            }
            set
            {
                this.m_ipeEndPoint = value;
            }
        }

        public Image Image
        {
            get
            {
                return this.m_imageUser;
            }
            set
            {
                Image imageOld;

                imageOld = m_imageUser;
                m_imageUser = value;

                // Unlike the other setters, no comparison is made: every assignment raises
                // ImageChange, even of the same image or of null.
                if (this.ImageChange != null)
                {
                    this.ImageChange(this, new ChangeEventArgs { OldObject = imageOld, NewObject = this.m_imageUser });
                }
            }
        }

        public object Tag
        {
            get
            {
                return this.m_objTag;
            }
            set
            {
                this.m_objTag = value;
            }
        }
    }
}

namespace ChatLibrary.Collections
{
    using System;
    using System.Collections;
    using System.Net;

    /// <summary>
    /// Holds UserInfo objects in insertion order. Contains, IndexOf and Remove match by endpoint
    /// through UserInfo.Equals.
    /// </summary>
    public class UserInfoCollection : IEnumerable
    {
        private ArrayList m_arUsersInfo;

        public UserInfoCollection()
        {
            this.m_arUsersInfo = new ArrayList();
        }

        /// <summary>
        /// Scans in order and returns the first stored user whose endpoint equals ipEndPoint, or
        /// null.
        /// </summary>
        public UserInfo UserInfoFromEndPoint(IPEndPoint ipEndPoint)
        {
            int i;

            for (i = 0; i < this.m_arUsersInfo.Count; i++)
            {
                if (((UserInfo) m_arUsersInfo[i]).EndPoint.Equals(ipEndPoint))
                {
                    return (UserInfo) this.m_arUsersInfo[i];
                }
            }

            return null;
        }

        public bool Contains(UserInfo uUser)
        {
            return this.m_arUsersInfo.Contains(uUser);
        }

        /// <summary>
        /// Adds without checking, so duplicates are possible here. Update avoids them.
        /// </summary>
        public void Add(UserInfo uUser)
        {
            this.m_arUsersInfo.Add(uUser);
        }

        public void Clear()
        {
            this.m_arUsersInfo.Clear();
        }

        public int IndexOf(UserInfo uUser)
        {
            return this.m_arUsersInfo.IndexOf(uUser);
        }

        public void Remove(UserInfo uUser)
        {
            this.m_arUsersInfo.Remove(uUser);
        }

        public void RemoveAt(int nIndex)
        {
            this.m_arUsersInfo.RemoveAt(nIndex);
        }

        /// <summary>
        /// When no stored user has the endpoint, inserts the given instance itself. Otherwise
        /// merges into the stored one, which keeps its event subscribers. For example, updating
        /// with a copy that carries a new nickname raises NickChange on the stored user, and the
        /// copy itself is not stored.
        /// </summary>
        public void Update(UserInfo uUser)
        {
            int nIndex;

            nIndex = IndexOf(uUser);

            if (nIndex == -1)
            {
                Add(uUser);
            }
            else
            {
                this[nIndex].Update(uUser);
            }
        }

        public virtual IEnumerator GetEnumerator()
        {
            return this.m_arUsersInfo.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return this.m_arUsersInfo.Count;
            }
        }

        /// <summary>
        /// Read-only indexer; changes go through Add, Update and the removal methods.
        /// </summary>
        public UserInfo this[int index]
        {
            get
            {
                return (UserInfo) this.m_arUsersInfo[index];
            }
        }
    }

    /// <summary>
    /// Holds a channel's member endpoints. Lookups use IPEndPoint value equality, so separate
    /// instances with the same address and port match.
    /// </summary>
    public class UserCollection : IEnumerable
    {
        private ArrayList m_arUsers;

        public UserCollection()
        {
            this.m_arUsers = new ArrayList();
        }

        public bool Contains(IPEndPoint ipeUser)
        {
            return this.m_arUsers.Contains(ipeUser);
        }

        public void Add(IPEndPoint ipeUser)
        {
            this.m_arUsers.Add(ipeUser);
        }

        public void Clear()
        {
            this.m_arUsers.Clear();
        }

        public int IndexOf(IPEndPoint ipeUser)
        {
            return this.m_arUsers.IndexOf(ipeUser);
        }

        /// <summary>
        /// Removing an endpoint that is not present does nothing.
        /// </summary>
        public void Remove(IPEndPoint ipeUser)
        {
            this.m_arUsers.Remove(ipeUser);
        }

        public void RemoveAt(int nIndex)
        {
            this.m_arUsers.RemoveAt(nIndex);
        }

        /// <summary>
        /// An endpoint already present is overwritten in its slot by the new instance, so Count
        /// stays the same, while a new endpoint is appended. For example, two Joins from one sender
        /// leave one entry.
        /// </summary>
        public void Update(IPEndPoint ipeUser)
        {
            int nIndex;

            nIndex = IndexOf(ipeUser);

            if (nIndex == -1)
            {
                Add(ipeUser);
            }
            else
            {
                this.m_arUsers[nIndex] = ipeUser;
            }
        }

        public virtual IEnumerator GetEnumerator()
        {
            return this.m_arUsers.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return this.m_arUsers.Count;
            }
        }

        /// <summary>
        /// Read-only indexer; Channel.Send iterates it to deliver to each member.
        /// </summary>
        public IPEndPoint this[int index]
        {
            get
            {
                return (IPEndPoint) this.m_arUsers[index];
            }
        }
    }
}
