/*
 * Stand-in for Outlook's folders and items (Microsoft.Office.Interop.Outlook), kept in memory.
 * Each has its ids, its session, a PropertyAccessor of its own and, for items, UserProperties;
 * the NameSpace's Add methods create and store them.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlUserPropertyType
    {
        olText = 1
    }

    public interface _MailItem
    {
        PropertyAccessor PropertyAccessor { get; }
    }

    public interface _AppointmentItem
    {
        NameSpace Session { get; }

        PropertyAccessor PropertyAccessor { get; }

        Recipients Recipients { get; }
    }

    public interface _ContactItem
    {
        PropertyAccessor PropertyAccessor { get; }
    }

    /// <summary>
    /// MAPIFolder is a class here, created by NameSpace.AddFolder. In Outlook's interop assembly it
    /// is an interface, implemented by a COM object that Outlook creates.
    /// </summary>
    public class MAPIFolder
    {
        internal MAPIFolder(NameSpace session, string entryID, string storeID)
        {
            Session = session;
            EntryID = entryID;
            StoreID = storeID;
            PropertyAccessor = new PropertyAccessor(this);
        }

        public NameSpace Session { get; }

        public string EntryID { get; }

        public string StoreID { get; }

        public PropertyAccessor PropertyAccessor { get; }
    }

    /// <summary>
    /// What the stand-in's items share (Outlook's items each declare these members).
    /// </summary>
    public abstract class ItemBase
    {
        internal ItemBase(NameSpace session, MAPIFolder parent, string entryID)
        {
            Session = session;
            Parent = parent;
            EntryID = entryID;
            PropertyAccessor = new PropertyAccessor(this);
            UserProperties = new UserProperties();
        }

        public NameSpace Session { get; }

        public object Parent { get; }

        public string EntryID { get; }

        public PropertyAccessor PropertyAccessor { get; }

        public UserProperties UserProperties { get; }
    }

    public class MailItem : ItemBase, _MailItem
    {
        internal MailItem(NameSpace session, MAPIFolder parent, string entryID)
            : base(session, parent, entryID)
        {
        }
    }

    public class AppointmentItem : ItemBase, _AppointmentItem
    {
        internal AppointmentItem(NameSpace session, MAPIFolder parent, string entryID)
            : base(session, parent, entryID)
        {
            Recipients = new Recipients(session);
        }

        public Recipients Recipients { get; }
    }

    public class ContactItem : ItemBase, _ContactItem
    {
        internal ContactItem(NameSpace session, MAPIFolder parent, string entryID)
            : base(session, parent, entryID)
        {
        }
    }

    public class UserProperties
    {
        private readonly Dictionary<string, UserProperty> properties = new Dictionary<string, UserProperty>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The property of that name, or null.
        /// </summary>
        public UserProperty Find(string Name)
        {
            UserProperty property;
            return properties.TryGetValue(Name, out property) ? property : null;
        }

        public UserProperty Add(string Name, OlUserPropertyType Type)
        {
            var property = new UserProperty(this, Name, Type);
            properties.Add(Name, property);
            return property;
        }

        internal void Remove(UserProperty property)
        {
            properties.Remove(property.Name);
        }
    }

    public class UserProperty
    {
        private readonly UserProperties owner;

        internal UserProperty(UserProperties owner, string name, OlUserPropertyType type)
        {
            this.owner = owner;
            Name = name;
            Type = type;
            Value = string.Empty;
        }

        public string Name { get; }

        public OlUserPropertyType Type { get; }

        public object Value { get; set; }

        public void Delete()
        {
            owner.Remove(this);
        }
    }
}
