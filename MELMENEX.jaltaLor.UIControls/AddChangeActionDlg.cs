/*
 * Lets the user add a new address or change an existing one by choosing its room, function, object
 * type, number and name. The constructor only stores the address and the mode. OnLoad localizes
 * the form, fills the controls from the address and its project, and in Change mode locks some
 * fields. OKButton_Click checks the number through NumberValidating, writes the choices back into
 * the address and only then sets DialogResult, so the form stays open until a valid number is
 * entered. For AddNew, the caller reads Count, AcceptDefaultName and DefaultName afterwards.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PDBEnums;

namespace MELMENEX.jaltaLor.UIControls
{
    public partial class AddChangeActionDlg : Form
    {
        /// <summary>
        /// Item type of eibTypeComboBox: it pairs an ObjectType value with its name, and ToString
        /// returns that name for display in the list.
        /// </summary>
        struct ComboBoxSource
        {
            public string name;
            public int index;
            public override string ToString()
            {
                return name;
            }
        }

        PPAddress address;
        int count;
        bool acceptDefaultName;
        string defaultName;
        DlgAction dlgAction;
        /// <summary>
        /// Reused scratch value: it is filled once per enum member in OnLoad, then set to the
        /// current type to select it, and read back from the selection in OKButton_Click.
        /// </summary>
        ComboBoxSource comboBoxSource;
        Address.ViewType viewType;
        Room selectedRoom;
        PPFunction selectedFunction;
        

        /// <summary>
        /// Only stores its arguments, because the controls are filled in OnLoad, so the address
        /// must be fully usable by the time the form loads.
        /// </summary>
        public AddChangeActionDlg(PPAddress address, DlgAction dlgAction, Address.ViewType viewType)
        {
            InitializeComponent();
            this.address = address;
            this.dlgAction = dlgAction;
            this.viewType = viewType;
        }

        public PPAddress Address
        {
            get
            {
                return address;
            }
        }

        /// <summary>
        /// Number of addresses to add; it is set only when OK is pressed in AddNew mode and
        /// otherwise stays 0.
        /// </summary>
        public int Count
        {
            get
            {
                return count;
            }
        }

        public bool AcceptDefaultName
        {
            get
            {
                return acceptDefaultName;
            }
        }

        /// <summary>
        /// Stays null unless OK in AddNew mode either got a non-empty name or accepted the
        /// address's own default name.
        /// </summary>
        public string DefaultName
        {
            get
            {
                return defaultName;
            }
        }

        public ObjectType ObjectType
        {
            get
            {
                return address.ObjectType;
            }
        }

        Project Project
        {
            get
            {
                return address.Project;
            }
        }

        void OnLoad(object sender, EventArgs e)
        {
            // Must run before the first LoadString, because the resource manager is built from
            // this assembly path and root name, and setting a different path drops any cached
            // manager.
            StringResources.AssemblyName = Assembly.GetExecutingAssembly().Location;
            StringResources.RootName = Path.GetFileNameWithoutExtension(StringResources.AssemblyName);

            switch (dlgAction)
            {
                case DlgAction.AddNew:
                    this.Text = StringResources.LoadString("{CF331281-5A7D-4300-962C-1380832F8337}");
                    countNumericUpDown.Visible = true;
                    countLabel.Visible = true;
                    acceptDefaultNamesCheckBox.Visible = true;
                    break;

                case DlgAction.Change:
                    this.Text = StringResources.LoadString("{40E34387-EE2F-4dcd-A16A-2E41B6764126}");
                    countNumericUpDown.Visible = false;
                    countLabel.Visible = false;
                    acceptDefaultNamesCheckBox.Visible = false;
                    // Once the address has associations its object type can no longer change; an
                    // address that is not new also locks function, room and number.
                    if (Address.AssociationsCount > 0)
                    {
                        eibTypeComboBox.Enabled = false;
                    }
                    if (address.IsNew == false)
                    {
                        functionComboBox.Enabled = false;
                        eibTypeComboBox.Enabled = false;
                        roomComboBox.Enabled = false;
                        numberTextBox.Enabled = false;
                    }
                    break;
            }
            actionNameLabel.Text = StringResources.LoadString("{E1A11442-D4AC-4ad2-A26F-DA9E47B88AF9}");
            roomNameLabel.Text = StringResources.LoadString("{91E9B1E4-44DA-4efe-8734-B31C4A15BECB}");
            functionLabel.Text = StringResources.LoadString("{1E27B190-0D63-410f-AE83-15B23630CC3F}");
            numberLabel.Text = StringResources.LoadString("{8C4B2F6E-7735-47f9-A836-B6710C33BDAD}");
            eibTypeLabel.Text = StringResources.LoadString("{0278CB82-FE73-417e-AA8A-3E8AB2E044D4}");
            cancelButton.Text = StringResources.LoadString("{26FB9D8E-6585-482a-B3E6-DE74F1A4FEA6}");
            countLabel.Text = StringResources.LoadString("{FF31D123-0F02-450c-B1FB-97C2F452DB4E}");
            acceptDefaultNamesCheckBox.Text = StringResources.LoadString("{0ECF0D83-5C38-4db6-889D-C45CC27C2123}");
            OKButton.Select();


            // Adds one entry per ObjectType member, cast through int, so the list follows the
            // enum's declared order.
            foreach (int i in Enum.GetValues(typeof(ObjectType)))
            {
                comboBoxSource.name = Enum.GetName(typeof(ObjectType), i);
                comboBoxSource.index = i;
                eibTypeComboBox.Items.Add(comboBoxSource);
            }

            comboBoxSource.index = (int)address.ObjectType;
            comboBoxSource.name = address.ObjectType.ToString();
            // Selecting with a freshly built struct works because ValueType equality compares the
            // fields, so it matches the list entry with the same index and name.
            eibTypeComboBox.SelectedItem = comboBoxSource;

            selectedRoom = address.Room;
            selectedFunction = address.Function;

            // Matching is by Name, not by reference: if several entries share the name the last
            // one stays selected, and if none matches nothing is selected.
            foreach (PPFunction function in Project.Functions)
            {
                functionComboBox.Items.Add(function);
                if (function.Name.Equals(selectedFunction.Name))
                {
                    functionComboBox.SelectedItem = function;
                }
            }

            foreach (Room room in Project.Rooms)
            {
                roomComboBox.Items.Add(room);
                if (room.Name.Equals(selectedRoom.Name))
                {
                    roomComboBox.SelectedItem = room;
                }
            }

            // A default name is shown as an empty box, which OKButton_Click treats as keeping the
            // current name.
            if (address.HasDefaultName)
            {
                nameTextBox.Text = "";
            }
            else
            {
                nameTextBox.Text = address.Name;
            }

            // The hint text showing the accepted number format depends on the project's address
            // level.
            if (Project.AddressLevel == GeneralLogic.Address.Level.LevelDevice)
            {
                intervalLabel.Text = "[0/1-15/2047]";
            }
            else
            {
                intervalLabel.Text = "[0/0/1-15/7/255]";
            }

            numberTextBox.Text = address.FormattedNumber;
            countNumericUpDown.Minimum = 1;
            // Limits how many addresses can be added based on PPAddress.AddressesCount; for
            // example, 100 existing addresses allow at most 32667.
            countNumericUpDown.Maximum = (32767 - PPAddress.AddressesCount);
            nameTextBox.Select();
        }

        /// <summary>
        /// Writes the choices back into the address. Count and default name are only filled for
        /// AddNew. A refused number keeps the dialog open and the address as it was.
        /// </summary>
        void OKButton_Click(object sender, EventArgs e)
        {
            // NumberValidating reports its result only through OKButton.Enabled, so that flag is
            // read right after the call.
            NumberValidating();
            if (!OKButton.Enabled) return;
            comboBoxSource = (ComboBoxSource)eibTypeComboBox.SelectedItem;
            address.ObjectType = (ObjectType)Enum.ToObject(typeof(ObjectType), comboBoxSource.index);

            Room room = roomComboBox.SelectedItem as Room;
            PPFunction function = functionComboBox.SelectedItem as PPFunction;

            // Switches on the project's outer device view type. In the first three views the
            // function is looked up within the chosen room, and a clone of it is added to the room
            // when missing, so the room holds its own function object.
            switch (Project.OuterDevice.AddressViewType)
            {
                case GeneralLogic.Address.ViewType.ObjectFirst:
                case GeneralLogic.Address.ViewType.RoomFirst:
                case GeneralLogic.Address.ViewType.FunctionFirst:

                    address.Room = room;
                    PPFunction f = room.GetFunction(function.Name);
                    if (f == null)
                    {
                        f = function.Clone() as PPFunction;
                        room.AddFunction(f);
                    }

                    address.Function = f;
                    break;

                // Mirror image for these views: the room is looked up within the chosen function,
                // and a clone of it is added to the function when missing.
                case GeneralLogic.Address.ViewType.ProductType:
                case GeneralLogic.Address.ViewType.Telegram:
                    address.Function = function;
                    Room r = function.GetRoom(room.Name);
                    if (r == null)
                    {
                        r = room.Clone() as Room;
                        function.AddRoom(r);
                    }
                    address.Room = r;
                    break;
            }

            // The number is parsed again from the text, which NumberValidating has just accepted.
            address.Number = PPAddress.GetNumber(numberTextBox.Text);
            if (dlgAction == DlgAction.AddNew)
            {
                count = (int)countNumericUpDown.Value;
                acceptDefaultName = acceptDefaultNamesCheckBox.Checked;
                // An empty name box leaves defaultName unchanged, so the address's own default can
                // still be applied below.
                if (nameTextBox.Text != null && !nameTextBox.Text.Equals(""))
                {
                    defaultName = nameTextBox.Text;
                }

                // Example: with the box left blank and the checkbox ticked, defaultName is still
                // null, so the address's DefaultName is taken.
                if (acceptDefaultName && string.IsNullOrEmpty(defaultName))
                {
                    defaultName = address.DefaultName;
                }
            }
            else
            {
                // A blank box keeps the current name, matching the empty box OnLoad shows for
                // default names.
                if (nameTextBox.Text != null && !nameTextBox.Text.Equals(""))
                {
                    address.SetName(nameTextBox.Text);
                }
            }
            // Setting DialogResult is what closes the modal dialog, because the OK button's own
            // DialogResult is None.
            DialogResult = DialogResult.OK;
        }

        void cancelButton_Click(object sender, EventArgs e)
        {
            // The Cancel button's DialogResult is already Cancel, so the dialog returns Cancel.
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void numberTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            NumberValidating();
        }

        /// <summary>
        /// Parses the box with PPAddress.GetNumber and asks the address whether the number is
        /// valid. A parse exception and an invalid number are handled the same way: error text,
        /// focus back on the box and a disabled OK button. A valid number clears the error and
        /// enables OK again.
        /// </summary>
        void NumberValidating()
        {
            try
            {
                string ss = numberTextBox.Text;
                ushort number = PPAddress.GetNumber(ss);
                if (address.IsValid(number))
                {
                    errorProvider.SetError(numberTextBox, "");
                    OKButton.Enabled = true;
                    return;
                }

                errorProvider.SetError(numberTextBox, StringResources.LoadString("{68FA0DF1-A734-4ac2-92B0-520BD3FB06B6}"));
                numberTextBox.Focus();
                OKButton.Enabled = false;
            }
            catch (Exception)
            {
                errorProvider.SetError(numberTextBox, StringResources.LoadString("{68FA0DF1-A734-4ac2-92B0-520BD3FB06B6}"));
                numberTextBox.Focus();
                OKButton.Enabled = false;
            }
        }
    }
}
