using System;
using System.Windows.Forms;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// What changed, on which item, and the value it held or concerns.
    /// </summary>
    public class ChangeEventDescription
    {
        public ChangeEventDescription(Item parent, ChangeEventSpecifier specifier)
        {
            Parent = parent;
            Specifier = specifier;
        }

        public Item Parent { get; private set; }
        public ChangeEventSpecifier Specifier { get; private set; }
        public object LastValue { get; set; }
    }

    public class ChangeEventArgs : EventArgs
    {
        public ChangeEventArgs(ChangeEventDescription description)
        {
            ChangeEventDescription = description;
        }

        public ChangeEventDescription ChangeEventDescription { get; private set; }
    }

    public delegate void DeviceChanged(Device device, ChangeEventArgs e);

    public class GroupAddressEventArgs : EventArgs
    {
    }

    public delegate void GroupAddressEventHandler(object sender, GroupAddressEventArgs e);

    /// <summary>
    /// Tells of a changed selection; a handler may cancel the change.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; private set; }
        public bool Cancel { get; set; }
        public ChangeEventSpecifier Specifier { get; set; }
    }

    public delegate void SelectionChangedEventHandler(object item, SelectionChangedEventArgs e);

    /// <summary>
    /// A command chosen from an item's context menu; a handler may cancel it.
    /// </summary>
    public class UICommandEventArgs : EventArgs
    {
        public UICommandEventArgs(Command command)
        {
            Command = command;
        }

        public Command Command { get; private set; }
        public bool Cancel { get; set; }
        public bool Checked { get; set; }
    }

    public delegate void UICommand(Item item, UICommandEventArgs e);

    /// <summary>
    /// A context menu entry of an item. A click raises OnUICommand; unless a handler cancels it,
    /// the item then carries the command out. A checkable entry toggles its check first.
    /// </summary>
    public class MenuItemCommand : MenuItem
    {
        private readonly Item item;

        public MenuItemCommand(string text, Command command, Item item)
            : base(text)
        {
            Command = command;
            this.item = item;
        }

        public Command Command { get; private set; }
        public bool Checkable { get; set; }

        public event UICommand OnUICommand;

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (Checkable)
                Checked = !Checked;
            UICommandEventArgs args = new UICommandEventArgs(Command) { Checked = Checked };
            if (OnUICommand != null)
                OnUICommand(item, args);
            if (!args.Cancel)
                item.Execute(Command);
        }
    }
}
