using System;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using MELMENEX.jaltaLor.PDBEnums;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// An element of the project: a node of the trees with its children, options, context menu,
    /// look and drag-and-drop rules.
    /// </summary>
    public abstract class Item
    {
        /// <summary>
        /// The model's texts: menu entries by command name, default names.
        /// </summary>
        internal static readonly ResourceManager Strings = new ResourceManager("MELMENEX.jaltaLor.GeneralLogic.Strings", typeof(Item).Assembly);
        private static readonly Dictionary<string, Image> images = new Dictionary<string, Image>();
        private readonly Guid id = Guid.NewGuid();

        public Guid ID
        {
            get { return id; }
        }

        public abstract string Name { get; }

        public Item Parent { get; set; }

        /// <summary>
        /// The project the item belongs to.
        /// </summary>
        public Project Project
        {
            get
            {
                Item item = this;
                while (item != null && !(item is Project))
                {
                    item = item.Parent;
                }
                return (Project)item;
            }
        }

        public virtual bool Exists
        {
            get { return true; }
        }

        public virtual bool Visible
        {
            get { return true; }
        }

        public virtual Item[] Children()
        {
            return new Item[0];
        }

        public virtual bool HasChildren
        {
            get { return Children().Length > 0; }
        }

        /// <summary>
        /// The names of the item's options, or null when it has none.
        /// </summary>
        public virtual string[] GetOptionList()
        {
            return null;
        }

        public virtual ushort OptionIndex
        {
            get { return 0; }
        }

        public virtual bool CanAttachOption(ushort index)
        {
            string[] options = GetOptionList();
            return options != null && index < options.Length;
        }

        public virtual void AttachOption(ushort index)
        {
        }

        public bool Disable { get; set; }

        /// <summary>
        /// The commands of the item's context menu, the default one first.
        /// </summary>
        protected virtual Command[] Commands
        {
            get { return new Command[0]; }
        }

        public virtual bool ContextMenuItemEnabled(int index)
        {
            return !Disable;
        }

        public ContextMenu GetContextMenu()
        {
            Command[] commands = Commands;
            if (commands.Length == 0)
                return null;
            ContextMenu menu = new ContextMenu();
            foreach (Command command in commands)
            {
                menu.MenuItems.Add(new MenuItemCommand(Strings.GetString(command.ToString()), command, CommandItem(command))
                {
                    Checkable = command == Command.Find
                });
            }
            menu.MenuItems[0].DefaultItem = true;
            return menu;
        }

        /// <summary>
        /// The item a command of the context menu acts on.
        /// </summary>
        protected virtual Item CommandItem(Command command)
        {
            return this;
        }

        /// <summary>
        /// Carries out a context menu command that no handler cancelled.
        /// </summary>
        public virtual void Execute(Command command)
        {
        }

        public virtual Color BackColor
        {
            get { return Color.Empty; }
        }

        public virtual bool TopBorder
        {
            get { return false; }
        }

        public virtual int ImageCount
        {
            get { return 1; }
        }

        public virtual int ImageIndex
        {
            get { return 0; }
        }

        /// <summary>
        /// The item's tree image, bmp/&lt;type name&gt;.bmp of this assembly, or none.
        /// </summary>
        public virtual Image Image
        {
            get { return LoadImage(GetType().Name); }
        }

        protected static Image LoadImage(string name)
        {
            lock (images)
            {
                Image image;
                if (!images.TryGetValue(name, out image))
                {
                    System.IO.Stream stream = typeof(Item).Assembly.GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp." + name + ".bmp");
                    image = stream == null ? null : Image.FromStream(stream);
                    images[name] = image;
                }
                return image;
            }
        }

        public virtual bool Bold
        {
            get { return false; }
        }

        public virtual bool CanDrag()
        {
            return false;
        }

        public virtual bool CanDrop(object data, DropAction dropAction)
        {
            return false;
        }

        public virtual void Drop(object data, DropAction dropAction)
        {
        }

        public bool IsNew { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
