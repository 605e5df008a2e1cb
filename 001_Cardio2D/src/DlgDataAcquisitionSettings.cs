/*
 * Presents and edits the acquisition settings held by the passed-in control: device, sample rate,
 * range, gain, digital and auxiliary analog inputs, reference switch, and one layout selector per
 * electrode-array slot. Initialize fills the designer controls from control.Settings. Only when no
 * experiment or viability task runs and the bus is not the file source does it wire handlers that
 * write each change straight back into control.Settings.DataSource. CreateComboBoxesMEA builds the
 * per-slot layout combo boxes at run time, and UpdateLayouts turns their selections into the MEA
 * entries of control.Settings. Two flags mute the device and layout handlers while code, not the
 * user, changes selections, and HandleSampleRateAndChipLayoutOptions is rerun after each change
 * because the offered sample rates and layouts depend on each other.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Branelor.CardioFileIO;

namespace Cardio2D
{
    /// <summary>
    /// Class DlgDataAcquisitionSettings.
    /// Implements the <see cref="System.Windows.Forms.Form" />
    /// </summary>
    /// <seealso cref="System.Windows.Forms.Form" />
    internal partial class DlgDataAcquisitionSettings : Form
    {
        #region private members

        /// <summary>
        /// Application controller passed to the constructor; every read and write of settings,
        /// device list and configuration goes through it.
        /// </summary>
        private Control control;
        /// <summary>
        /// Device list behind comboBoxDevices, filled in the same order as the combo items so a
        /// combo index picks the matching entry; assigned only in the hardware branch of Initialize
        /// and in the drop-down handler.
        /// </summary>
        private List<DataSource.DataAcquisitionDevices> devices;
        /// <summary>
        /// Device whose connectors and vendor/product IDs drive the layout combos; copied from
        /// control.DataSource.CurrentDevice each time those combos are rebuilt.
        /// </summary>
        private DataSource.DataAcquisitionDevices currentDevice;
        /// <summary>
        /// Labels and combo boxes created per slot by CreateComboBoxesMEA; index n in comboBoxesMEA
        /// is slot n+1, and both lists are emptied and their controls removed from the form before
        /// each rebuild.
        /// </summary>
        private readonly List<Label> labelsMEA = new List<Label>();
        private readonly List<ComboBox> comboBoxesMEA = new List<ComboBox>();
        /// <summary>
        /// The eight designer check boxes in order Analog1 to Analog8, so index i pairs with entry
        /// i of AuxAnalogChannelsEnabled; it stays empty in simulation, where the loops over it do
        /// nothing.
        /// </summary>
        private readonly List<CheckBox> checkBoxesAuxAnalogIn = new List<CheckBox>();
        /// <summary>
        /// When false, OnChipLayoutChanged returns at once; cleared while layout combos are built
        /// or set in bulk so those programmatic selections do not rewrite the MEA settings.
        /// </summary>
        bool notifyChipLayoutChange = true;
        /// <summary>
        /// When false, OnComboBoxDeviceSelectedIndexChanged returns at once, so filling or
        /// reselecting the device list does not switch the device.
        /// </summary>
        bool notifyDeviceChange = true;

        #endregion private members

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DlgDataAcquisitionSettings"/> class.
        /// </summary>
        /// <param name="control">The control.</param>
        public DlgDataAcquisitionSettings(Control control)
        {
            this.control = control;
            InitializeComponent();
            // InitializeComponent must run first because Initialize fills and wires the controls
            // it creates.
            Initialize(control);
        }
        #endregion Constructors

        #region Initialize

        /// <summary>
        /// Initializes the specified control.
        /// </summary>
        /// <param name="control">The control.</param>
        private void Initialize(Control control)
        {
            // The button only closes the form; each setting has already been written by its own
            // change handler, so nothing is applied on close.
            buttonClose.Click += OnButtonCloseClick;
            // Muted for all of Initialize so setting comboBoxDevices.SelectedIndex below does not
            // trigger a device switch; restored just before the final options refresh.
            notifyDeviceChange = false;

            // if a measurement or viability task is active, disable the options
            if (control.IsTaskRunning(enTask.Experiment) || control.IsTaskRunning(enTask.Viability))
            {
                // While a task runs each option combo gets only the current value as its single
                // item, so the dialog shows the settings without offering alternatives; no change
                // handlers are attached in this branch.
                comboBoxDevices.Items.Add($"{control.Settings.DataSource.DeviceName} {control.Settings.DataSource.SerialNumber}");
                comboBoxDevices.SelectedIndex = 0;
                comboBoxSampleRate.Items.Add(control.Settings.DataSource.SampleRateAS);
                comboBoxSampleRate.SelectedIndex = 0;
                comboBoxRange.Items.Add(control.Settings.DataSource.RangeAS);
                comboBoxRange.SelectedIndex = 0;
                // The stored switch value is the key into Me2100ExtReference that yields the text
                // shown.
                comboBoxExtReference.Items.Add(PropertyDlgDataAcq.Me2100ExtReference[control.Settings.DataSource.Me2100Hs32ReferenceElectrodeSwitch]);
                comboBoxExtReference.SelectedIndex = 0;
                checkBoxDigitalChannel.Checked = control.Settings.DataSource.DigitalChannelEnabled;
                checkBoxesAuxAnalogIn.Add(checkBoxAnalog1);
                checkBoxesAuxAnalogIn.Add(checkBoxAnalog2);
                checkBoxesAuxAnalogIn.Add(checkBoxAnalog3);
                checkBoxesAuxAnalogIn.Add(checkBoxAnalog4);
                checkBoxesAuxAnalogIn.Add(checkBoxAnalog5);
                checkBoxesAuxAnalogIn.Add(checkBoxAnalog6);
                checkBoxesAuxAnalogIn.Add(checkBoxAnalog7);
                checkBoxesAuxAnalogIn.Add(checkBoxAnalog8);
                // No CheckedChanged handler is attached in this branch, so loading the states
                // writes nothing back.
                InitAuxAnalogInCheckBoxes(false);

                // A gain below 0.001 counts as unset and shows a red prompt instead of a number;
                // the device switch and gain-leave handlers use the same test.
                if (control.Settings.DataSource.Gain >= 0.001)
                {
                    textBoxGain.ForeColor = System.Drawing.Color.Black;
                    textBoxGain.Text = control.Settings.DataSource.Gain.ToString();
                }
                else
                {
                    textBoxGain.ForeColor = System.Drawing.Color.Red;
                    textBoxGain.Text = "Please enter amplifier gain.";
                }

                textBoxResolution.Text = control.Settings.DataSource.Resolution.ToString();
                textBoxChannels.Text = control.Settings.DataSource.HWChannels.ToString();
                // currentDevice must be set before CreateComboBoxesMEA, which reads its connectors
                // and IDs.
                currentDevice = control.DataSource.CurrentDevice;
                CreateComboBoxesMEA(control.Settings);
                // Enable(false) locks every editable control, whatever the device bus.
                Enable(false);
            }
            else
            {
                comboBoxDevices.Items.Clear();

                // The code elsewhere treats the last entry of SampleRates as the rate it drops and
                // restores.
                for (var i = 0; i < PropertyDlgDataAcq.SampleRates.Length; i++)
                    comboBoxSampleRate.Items.Add(PropertyDlgDataAcq.SampleRates[i]);

                // remove 50kHz for BRANELOR USB3.0 interface
                if((int)control.DataSource.CurrentDevice.DeviceID.IdProduct == 0xC543)
                {
                    var idx = comboBoxSampleRate.FindStringExact(PropertyDlgDataAcq.SampleRates.Last());
                    comboBoxSampleRate.Items.RemoveAt(idx);
                }

                // Product ID 0x80E8 gets the full MCCardRanges list; any other device gets only
                // its current range.
                if((int)control.DataSource.CurrentDevice.DeviceID.IdProduct == 0x80E8)
                    comboBoxRange.Items.AddRange(PropertyDlgDataAcq.MCCardRanges);
                else
                    comboBoxRange.Items.Add(control.Settings.DataSource.RangeAS);

                // All reference options are offered, and the stored switch value selects the
                // matching display text.
                var extRefs = PropertyDlgDataAcq.Me2100ExtReference.Values.ToArray();
                comboBoxExtReference.Items.AddRange(extRefs);
                comboBoxExtReference.SelectedIndex = comboBoxExtReference.FindStringExact(PropertyDlgDataAcq.Me2100ExtReference[control.Settings.DataSource.Me2100Hs32ReferenceElectrodeSwitch]);

                bool deviceFound = false;

                // With the file source the device combo shows one simulator entry, no change
                // handlers are attached, currentDevice stays unset and no layout combos are built.
                if(control.Settings.DataSource.DeviceBus == enDeviceBus.FileSource)
                {
                    comboBoxDevices.Items.Add("Simulator");
                    comboBoxDevices.SelectedIndex = 0;
                }
                else
                {
                    // Handlers are attached before the saved values are selected below, so that
                    // selection passes through OnSampleRateChanged and OnRangeChanged and writes
                    // the same values back.
                    comboBoxSampleRate.SelectedIndexChanged += OnSampleRateChanged;
                    comboBoxRange.SelectedIndexChanged += OnRangeChanged;
                    checkBoxDigitalChannel.CheckedChanged += OnCheckBoxDigitalChannelCheckedChanged;
                    checkBoxDigitalChannel.Enabled = DeviceHelper.IsDigitalChannelAllowed(control.Settings.DataSource.DataAcquisitionSystem);
                    checkBoxDigitalChannel.Checked = control.Settings.DataSource.DigitalChannelEnabled;
                    checkBoxesAuxAnalogIn.Add(checkBoxAnalog1);
                    checkBoxesAuxAnalogIn.Add(checkBoxAnalog2);
                    checkBoxesAuxAnalogIn.Add(checkBoxAnalog3);
                    checkBoxesAuxAnalogIn.Add(checkBoxAnalog4);
                    checkBoxesAuxAnalogIn.Add(checkBoxAnalog5);
                    checkBoxesAuxAnalogIn.Add(checkBoxAnalog6);
                    checkBoxesAuxAnalogIn.Add(checkBoxAnalog7);
                    checkBoxesAuxAnalogIn.Add(checkBoxAnalog8);
                    // Loaded before the CheckedChanged handlers are attached next, so loading does
                    // not write back.
                    InitAuxAnalogInCheckBoxes(false);

                    foreach (var box in checkBoxesAuxAnalogIn)
                    {
                        box.CheckedChanged += OnCheckBoxAnalogChannelCheckedChanged;
                    }

                    comboBoxExtReference.SelectedIndexChanged += OnComboBoxExtReferenceSelectedIndexChanged;

                    devices = control.DataSource.DeviceList;
                    for (int i = 0; i < devices.Count; i++)
                    {
                        string name = devices[i].DeviceName;
                        // Each entry reads as name, optional USB suffix and serial, the same
                        // format the drop-down handler builds.
                        if (devices[i].DeviceID.BcdDevice == 0xFF || devices[i].DeviceID.BcdDevice == 0x0300)
                        {
                            name += " (USB 3.0)";
                        }
                        string serial = devices[i].SerialNumber;
                        comboBoxDevices.Items.Add($"{name} {serial}");

                        // Only vendor and product ID are compared here, so with two devices of the
                        // same model the first in the list is selected; the drop-down handler also
                        // compares the serial number.
                        if ((int)devices[i].DeviceID.IdVendor == control.Settings.DataSource.VendorID &&
                            (int)devices[i].DeviceID.IdProduct == control.Settings.DataSource.ProductID)
                        {
                            deviceFound = true;
                            comboBoxDevices.SelectedIndex = i;
                            comboBoxSampleRate.SelectedIndex = comboBoxSampleRate.FindStringExact(control.Settings.DataSource.SampleRateAS);
                            comboBoxRange.SelectedIndex = comboBoxRange.FindStringExact(control.Settings.DataSource.RangeAS);
                            currentDevice = control.DataSource.CurrentDevice;
                            // Passing the settings lets each slot preselect its stored layout.
                            CreateComboBoxesMEA(control.Settings);
                            break;
                        }
                    }
                }

                if (control.Settings.DataSource.Gain >= 0.001)
                {
                    textBoxGain.ForeColor = System.Drawing.Color.Black;
                    textBoxGain.Text = control.Settings.DataSource.Gain.ToString();
                }
                else
                {
                    textBoxGain.ForeColor = System.Drawing.Color.Red;
                    textBoxGain.Text = "Please enter amplifier gain.";
                }

                textBoxResolution.Text = control.Settings.DataSource.Resolution.ToString();
                textBoxChannels.Text = control.Settings.DataSource.HWChannels.ToString();

                // default setting
                if (!deviceFound)
                {
                    // When no listed device matches the saved IDs, "10 kHz" and the first range
                    // are chosen; FindStringExact returns -1 if that text is absent, which clears
                    // the selection.
                    comboBoxSampleRate.SelectedIndex = comboBoxSampleRate.FindStringExact("10 kHz");
                    comboBoxRange.SelectedIndex = 0;
                }

                // File simulation
                if (control.Configuration.Simulate)
                {
                    // Simulation locks everything; Enable(true) still opens only the controls the
                    // bus and device allow.
                    Enable(false);
                }
                else
                {
                    Enable(true);
                }
            }

            // Re-enabled before the refresh so later user picks in comboBoxDevices switch the
            // device.
            notifyDeviceChange = true;
            // Run once after all selections are made so the top sample rate and the ExtI32 layout
            // entries match the loaded rate and routing.
            HandleSampleRateAndChipLayoutOptions();
        }

        /// <summary>
        /// Creates the ComboBoxes mea.
        /// </summary>
        /// <param name="settings">The settings.</param>
        private void CreateComboBoxesMEA(Settings settings = null)
        {
            // Muted until the end so adding items and setting SelectedIndex on the new combos does
            // not fire OnChipLayoutChanged and rewrite the MEAs.
            notifyChipLayoutChange = false;

            //remove already existing controls
            foreach (var label in labelsMEA)
            {
                this.Controls.Remove(label);
            }
            labelsMEA.Clear();

            foreach (var cbox in comboBoxesMEA)
            {
                // The handler is detached before the old combos are dropped so removed controls no
                // longer call OnChipLayoutChanged.
                cbox.SelectedIndexChanged -= OnChipLayoutChanged;
                this.Controls.Remove(cbox);
            }

            comboBoxesMEA.Clear();

            // Rows are tempY (twice the reference label's height) apart, starting two rows under
            // the reference label; with a 13-pixel label tempY is 26 and slot 1's label sits at
            // 255 + 26 + 26 = 307.
            var tempY = labelExtReference.Height * 2;
            var x1 = labelExtReference.Location.X;
            var y1 = labelExtReference.Location.Y + tempY;
            var x2 = comboBoxExtReference.Location.X;
            var y2 = comboBoxExtReference.Location.Y + tempY;

            // Without settings, as after a device switch, routing counts as Standard, so each
            // slot's lookup position equals its counter and no combo is hidden.
            var routing = enChannelRouting.Standard;
            if(settings != null && settings.DataSource != null)
                routing = settings.DataSource.ChannelRouting;

            // cntr numbers slots from 1 across all connectors and advances once per created combo,
            // not per connector; it becomes the MEA_n label, the combo name and its Tag.
            var cntr = 1;
            foreach (var connector in currentDevice.MEAConnectors)
            {
                // A DualConnector yields two slots, NoConnector none, and every other connector,
                // LedDriver included, one.
                int number = 1;
                if (connector == enMEAConnector.DualConnector)
                {    
                    number = 2;
                }
                else if (connector == enMEAConnector.LedDriver)
                {
                    number = 1;
                }
                else if(connector == enMEAConnector.NoConnector)
                {   
                    number = 0;
                }
                for (int i = 0; i < number; cntr++, i++)
                {
                    string name = "MEA_" + (cntr);
                    var label = new Label();
                    Controls.Add(label);
                    labelsMEA.Add(label);
                    label.Location = new System.Drawing.Point(x1, y1 + cntr * tempY);
                    label.Name = name;
                    label.Text = name;

                    var combo = new ComboBox();
                    Controls.Add(combo);
                    comboBoxesMEA.Add(combo);
                    combo.DropDownStyle = ComboBoxStyle.DropDownList;
                    combo.FlatStyle = FlatStyle.Flat;
                    combo.FormattingEnabled = true;
                    combo.Location = new System.Drawing.Point(x2, y2 + cntr * tempY);
                    combo.Name =  (cntr).ToString();
                    // The Tag holds the 1-based slot number that OnChipLayoutChanged uses as the
                    // MEA ID.
                    combo.Tag = cntr;
                    combo.Size = new System.Drawing.Size(comboBoxDevices.Width, comboBoxDevices.Height);
                    combo.TabIndex = 19;
                    combo.SelectedIndexChanged += OnChipLayoutChanged;

                    var layouts = control.Configuration.GetMEALayouts((int)currentDevice.DeviceID.IdVendor, (int)currentDevice.DeviceID.IdProduct, connector);
                    // MEA2100-HS32_####_StdIF-ExtI32 and -EXT can't be mounted at the Side connector
                    // if LNA is mounted
                    if (connector == enMEAConnector.Connector2 || connector == enMEAConnector.Connector3)
                    {
                        // The ExtI32 layout is removed from side connectors 2 and 3 whenever the
                        // device also lists an LNA connector; HandleSampleRateAndChipLayoutOptions
                        // applies the same rule.
                        if (currentDevice.MEAConnectors.Contains(enMEAConnector.LNA))
                        {
                            layouts.Remove(enLayout.MEA2100_HS32_ExtI32);
                        }
                    }

                    foreach (var layout in layouts)
                        combo.Items.Add(layout);

                    // pos maps the slot to the MEA ID whose stored layout is preselected:
                    // ForceChip1 gives slot 1 → 1 and slot 2 → 7; the MEA1060 routings give slot 2
                    // → 3; ME1500_4 maps slots 1–4 to 1, 1, 2, 2 and hides slots 2 and 4; ME1500_8
                    // maps slots 1–4 to 1, 2, 3, 1 and hides slot 4.
                    int pos = cntr;
                    switch (routing)
                    {
                        case enChannelRouting.ForceChip1:
                            {
                                pos = ((cntr - 1) * 6) + 1;
                                break;
                            }
                        case enChannelRouting.MEA1060_9chipsVersion:
                        case enChannelRouting.MEA1060_16chipsVersion:
                        case enChannelRouting.MEA1060_LNA:
                            {
                                pos = ((cntr - 1) * 2) + 1;
                                break;
                            }
                        case enChannelRouting.ME1500_4_ConnectorSet:
                            {
                                pos = ((cntr % 2) + (cntr / 2));
                                combo.Visible = (cntr % 2 != 0);
                                break;
                            }
                        case enChannelRouting.ME1500_8_ConnectorSet:
                            {
                                pos = ((cntr % 4) + (cntr / 4));
                                combo.Visible = (cntr % 4 != 0);
                                break;
                            }
                        default:
                            break;

                    }

                    // A stored layout for pos is selected when the combo offers it; otherwise the
                    // first entry, or no selection when the list is empty.
                    if (settings != null && settings.MEAs?.Exist(pos) == true)
                    {
                        int index = combo.FindStringExact(settings.MEAs[(pos)].MEA.Layout.ToString());
                        if (index >= 0)
                        {
                            combo.SelectedIndex = index;
                        }
                        else if (combo.Items.Count > 0)
                        {
                            combo.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        combo.SelectedIndex = combo.Items.Count > 0 ? 0 : -1;
                    }
                }
            }

            notifyChipLayoutChange = true;
        }

        /// <summary>
        /// Rebuilds every MEA entry in control.Settings from the current combo selections; all old
        /// entries and their stimulation tool sites are removed first, so every MEA ID is created
        /// anew.
        /// </summary>
        private void UpdateLayouts()
        {

            // handle MEA settings
            int sCntr;

            // remove old MEAs and sites for StimTool
            foreach (int ID in control.Settings.MEAs.MEAIDs)
            {
                // Sites are removed for each existing ID before RemoveMEAs clears the list, while
                // the IDs can still be enumerated.
                control.RemoveStimulationToolSites(ID);
            }
            control.Settings.MEAs.RemoveMEAs();

            // sCntr counts combo slots from 1 and rises on every loop pass, including passes for
            // combos without a valid selection.
            sCntr = 1; 

            for (int pos = 0; pos < comboBoxesMEA.Count; pos++)
            {
                // A combo with no selection or with text that is not an enLayout name creates no
                // entry but still uses up a slot number.
                if (Enum.TryParse(comboBoxesMEA[pos]?.SelectedItem?.ToString(), out enLayout layout))
                {
                    var chip = control.Configuration.GetMEAChip((int)currentDevice.DeviceID.IdVendor, (int)currentDevice.DeviceID.IdProduct, layout);

                    // Routing is taken from each chip in turn, so with several slots the last
                    // parsed layout decides control.DataSource.ChannelRouting.
                    control.DataSource.ChannelRouting = chip.ChannelRouting;

                    // ForceChip1 spaces IDs by six (6*sCntr-5, slot 2 → 7), the MEA1060 routings
                    // by two (2*sCntr-1, slot 2 → 3), and any other routing uses sCntr itself.
                    int meaId = sCntr;
                    if(chip.ChannelRouting == enChannelRouting.ForceChip1)
                    {
                        meaId = 6 * sCntr - 5;
                    }
                    else if (chip.ChannelRouting == enChannelRouting.MEA1060_16chipsVersion ||
                        chip.ChannelRouting == enChannelRouting.MEA1060_9chipsVersion ||
                        chip.ChannelRouting == enChannelRouting.MEA1060_LNA)
                    {
                        meaId = 2 * sCntr - 1;
                    }

                    string name = "MEA " + (meaId).ToString();

                    var branelorWells = chip.Wells;

                    // A chip with several wells gets one entry per well under consecutive IDs from
                    // meaId; slot 1 with three wells under Standard routing creates IDs 1, 2 and
                    // 3.
                    if (branelorWells.Count > 1)
                    {
                        for (int i = 0; i < branelorWells.Count; i++)
                        {
                            // These three layouts name each entry by its ID ("MEA 1", "MEA 2" …);
                            // other multi-well layouts name it by slot, a dot and the well entry.
                            if (layout == enLayout.MEA1060_HS16_StdIF_EXT164 ||
                               layout == enLayout.MEA1060_HS16_StdIF_EXT_Extended ||
                               layout == enLayout.MEA1060_HS16_StdIF_LNA64_64_StdIF_EXT_128
                           ) // Name it MEA1, MEA2 ...
                            {
                                name = "MEA ";
                                name += (meaId).ToString();
                            }
                            else
                            {
                                name = "MEA ";
                                name += (sCntr).ToString();
                                name += ".";
                                name += branelorWells[i];
                            }

                            control.Settings.MEAs.SetMEA(meaId, name, chip.ChipLayout, control.Settings);

                            meaId++;
                        }
                    }
                    else
                    {
                        control.Settings.MEAs.SetMEA(meaId, name, chip.ChipLayout, control.Settings);
                    }     

                    // ME1500 connector sets span several combos, so the extra pos increments skip
                    // the hidden followers, one for the 4-set and three for the 8-set; sCntr still
                    // rises only once.
                    if (chip.ChannelRouting == enChannelRouting.ME1500_4_ConnectorSet)
                    {
                        pos++; //skip next combobox
                    }
                    else if (chip.ChannelRouting == enChannelRouting.ME1500_8_ConnectorSet)
                    {
                        pos = pos + 3; //skip next three comboboxes
                    }
                }
                sCntr++;
            }

            // force apply SampleRates and comboBox status
            HandleSampleRateAndChipLayoutOptions();
        }

        #endregion Initialize

        /// <summary>
        /// Enables the specified enable.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        private void Enable(bool enable)
        {
            // An empty layout combo stays disabled even when enable is true.
            foreach (var combo in comboBoxesMEA)
            {
                combo.Enabled = ((combo.Items.Count > 0) & enable);
            }

            // The bus decides which controls may open at all, and enable opens only those; the
            // file source locks everything.
            if (control.Settings.DataSource.DeviceBus == enDeviceBus.FileSource)
            {
                comboBoxDevices.Enabled = false;
                comboBoxSampleRate.Enabled = false;
                comboBoxRange.Enabled = false;
                checkBoxDigitalChannel.Enabled = false;
                foreach (var box in checkBoxesAuxAnalogIn)
                {
                    box.Enabled = false;
                }
                textBoxGain.ReadOnly = true;
                comboBoxExtReference.Enabled = false;
            }
            else if (control.Settings.DataSource.DeviceBus == enDeviceBus.BranelorUsb)
            {
                // On this USB bus the range combo is always locked; digital, aux analog, gain and
                // reference further depend on what DeviceHelper allows for the acquisition system
                // and connectors.
                comboBoxDevices.Enabled = enable;
                comboBoxSampleRate.Enabled = enable;
                comboBoxRange.Enabled = false;
                checkBoxDigitalChannel.Enabled = enable && DeviceHelper.IsDigitalChannelAllowed(control.Settings.DataSource.DataAcquisitionSystem);
                // analogEnabled holds one flag per channel; with four flags, boxes 5 to 8 are
                // disabled.
                var analogEnabled = DeviceHelper.IsAuxAnalogChannelAllowed(control.Settings.DataSource.DataAcquisitionSystem, control.Settings.DataSource.SerialNumber, control.Settings.DataSource.MEAConnectors);
                for (int i = 0; i < checkBoxesAuxAnalogIn.Count && i < checkBoxesAuxAnalogIn.Count; i++)
                {
                    if (i < analogEnabled.Length) // the device may allow fewer analog channels than there are check boxes
                    {
                        checkBoxesAuxAnalogIn[i].Enabled = enable && analogEnabled[i];
                    }
                    else
                    {
                        checkBoxesAuxAnalogIn[i].Enabled = false;
                    }
                }

                // the amp. gain cannot be changed for MEA2100, ME2100, MeaMini, MeaDual, NA64 and USBMEA64
                if (control.Settings.DataSource.IsMea2100OrMea2100Lite() || control.Settings.DataSource.IsMe2100OrMea2100Mini() ||
                    control.Settings.DataSource.DataAcquisitionSystem == enDataAcquisitionSystem.MeaDual ||
                    control.Settings.DataSource.DataAcquisitionSystem == enDataAcquisitionSystem.MeaNA64 ||
                    control.Settings.DataSource.DataAcquisitionSystem == enDataAcquisitionSystem.UsbMea64)
                {
                    textBoxGain.ReadOnly = true;
                }
                else
                {
                    textBoxGain.ReadOnly = !enable;
                }

                if(DeviceHelper.IsExternalStimulationAllowed(control.Settings.DataSource.DataAcquisitionSystem,control.Settings.DataSource.MEAConnectors))
                    comboBoxExtReference.Enabled = enable;
                else
                    comboBoxExtReference.Enabled = false;
            }
            else if (control.Settings.DataSource.DeviceBus == enDeviceBus.HS1)
            {
                // On HS1 the device, rate, range and gain follow enable, while digital, aux analog
                // and reference stay locked.
                comboBoxDevices.Enabled = enable;
                comboBoxSampleRate.Enabled = enable;
                comboBoxRange.Enabled = enable;
                checkBoxDigitalChannel.Enabled = false;
                foreach (var box in checkBoxesAuxAnalogIn)
                {
                    box.Enabled = false;
                }
                textBoxGain.ReadOnly = !enable;
                comboBoxExtReference.Enabled = false;
            }
            else
            {
                // Any other bus follows enable for device, rate and range, but gain stays
                // read-only.
                comboBoxDevices.Enabled = enable;
                comboBoxSampleRate.Enabled = enable;
                comboBoxRange.Enabled = enable;
                checkBoxDigitalChannel.Enabled = false;
                foreach (var box in checkBoxesAuxAnalogIn)
                {
                    box.Enabled = false;
                }
                textBoxGain.ReadOnly = true;
                comboBoxExtReference.Enabled = false;
            }
        }

        #region EventHandlers

        /// <summary>
        /// Called when [combo box device drop down].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnComboBoxDeviceDropDown(object sender, EventArgs e)
        {
            // The list is rebuilt each time it opens so newly attached devices appear; muting
            // keeps the clear and reselection below from switching devices.
            notifyDeviceChange = false;
            comboBoxDevices.Items.Clear();
            // devices is replaced with the fresh list so combo and list indices stay aligned for
            // the selection handler.
            devices = control.DataSource.DeviceList;

            for (int i = 0; i < devices.Count; i++)
            {
                string name = devices[i].DeviceName;
                if (devices[i].DeviceID.BcdDevice == 0xFF || devices[i].DeviceID.BcdDevice == 0x0300)
                {
                    name += " (USB 3.0)";
                }
                string serial = devices[i].SerialNumber;
                comboBoxDevices.Items.Add($"{name} {serial}");

                // Serial numbers are compared too, so identical models are told apart; with no
                // match the combo stays unselected after Clear.
                if ((int)devices[i].DeviceID.IdVendor == control.Settings.DataSource.VendorID &&
                    (int)devices[i].DeviceID.IdProduct == control.Settings.DataSource.ProductID &&
                    devices[i].SerialNumber == control.Settings.DataSource.SerialNumber) // Added SerialNumber in order to be able to find the right devices for MEA64
                {
                    comboBoxDevices.SelectedIndex = i;
                }
            }
            notifyDeviceChange = true;
        }

        /// <summary>
        /// Called when [combo box device selected index changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnComboBoxDeviceSelectedIndexChanged(object sender, EventArgs e)
        {
            if (!notifyDeviceChange)
            {
                return;
            }

            // Indexing devices relies on both being filled in the same order; a SelectedIndex of
            // -1 would be out of range, which the mute flag keeps away while the list is rebuilt.
            var device = devices[((ComboBox)sender).SelectedIndex];

            // Only a different product ID or serial number counts as a new device; reselecting the
            // current one does nothing.
            if (control.DataSource.CurrentDevice.DeviceID.IdProduct != device.DeviceID.IdProduct || control.DataSource.CurrentDevice.SerialNumber != device.SerialNumber)
            {
                // The whole switch runs between DataAcquisitionSetup Start and Stop commands sent
                // to the control.
                control.Command(enTask.DataAcquisitionSetup, enCommand.Start);
                control.SetDevice(device);
                if ((int)control.DataSource.CurrentDevice.DeviceID.IdProduct == 0xC543)
                {
                    // Guarded because the last rate may already be missing from the list.
                    var idx = comboBoxSampleRate.FindStringExact(PropertyDlgDataAcq.SampleRates.Last());
                    if(idx >= 0)
                    {
                        comboBoxSampleRate.Items.RemoveAt(idx);
                    }
                }
                comboBoxSampleRate.SelectedIndex = comboBoxSampleRate.FindStringExact(control.Settings.DataSource.SampleRateAS);
                // The range handler is detached while the list is cleared and refilled so those
                // intermediate selections do not overwrite RangeAS.
                comboBoxRange.SelectedIndexChanged -= OnRangeChanged;
                comboBoxRange.Items.Clear();
                if ((int)control.DataSource.CurrentDevice.DeviceID.IdProduct == 0x80E8)
                    comboBoxRange.Items.AddRange(PropertyDlgDataAcq.MCCardRanges);
                else
                    comboBoxRange.Items.Add(control.Settings.DataSource.RangeAS);
                comboBoxRange.SelectedIndex = comboBoxRange.FindStringExact(control.Settings.DataSource.RangeAS);
                comboBoxRange.SelectedIndexChanged += OnRangeChanged;
                checkBoxDigitalChannel.Enabled = DeviceHelper.IsDigitalChannelAllowed(control.Settings.DataSource.DataAcquisitionSystem);
                checkBoxDigitalChannel.Checked = control.Settings.DataSource.DigitalChannelEnabled;
                // Reloaded with the check box handlers detached, so the boxes' old states are not
                // written into the new device's settings while they are loaded one by one.
                foreach (var box in checkBoxesAuxAnalogIn)
                {
                    box.CheckedChanged -= OnCheckBoxAnalogChannelCheckedChanged;
                }
                InitAuxAnalogInCheckBoxes(true);
                foreach (var box in checkBoxesAuxAnalogIn)
                {
                    box.CheckedChanged += OnCheckBoxAnalogChannelCheckedChanged;
                }

                if (control.Settings.DataSource.Gain >= 0.001)
                {
                    textBoxGain.ForeColor = System.Drawing.Color.Black;
                    textBoxGain.Text = control.Settings.DataSource.Gain.ToString();
                }
                else
                {
                    textBoxGain.ForeColor = System.Drawing.Color.Red;
                    textBoxGain.Text = "Please enter amplifier gain.";
                }

                textBoxResolution.Text = control.Settings.DataSource.Resolution.ToString();
                textBoxChannels.Text = control.Settings.DataSource.HWChannels.ToString();
                currentDevice = control.DataSource.CurrentDevice;

                // Called without settings, so every slot gets Standard routing and its first
                // layout, which UpdateLayouts then stores as the new MEA set.
                CreateComboBoxesMEA();

                // force handling of sampleRates and comboBoxes before first update
                HandleSampleRateAndChipLayoutOptions();

                // Runs after the options refresh so it reads combos already trimmed for the
                // current rate.
                UpdateLayouts();

                this.Refresh();
                control.Command(enTask.DataAcquisitionSetup, enCommand.Stop);
                // Enable(true) reopens only the controls the bus and new device allow.
                Enable(true);
            }
        }

        /// <summary>
        /// Initializes the analog in check boxes.
        /// </summary>
        private void InitAuxAnalogInCheckBoxes(bool overWriteEnable)
        {

            // Each entry is read as (Item1 channel key, Item2 allowed, Item3 enabled); boxes past
            // the list's end are disabled and unchecked, so with four entries boxes 5 to 8 are
            // off. A tooltip with the 1-based channel number is set on every call.
            for (int i = 0; i < checkBoxesAuxAnalogIn.Count; i++)
            {
                var tt = new ToolTip();
                tt.SetToolTip(checkBoxesAuxAnalogIn[i], "Aux. Analog In " + (i + 1).ToString());
                if (i < control.Settings.DataSource.AuxAnalogChannelsEnabled.Count)
                {
                    checkBoxesAuxAnalogIn[i].Enabled = control.Settings.DataSource.AuxAnalogChannelsEnabled[i].Item2;
                    checkBoxesAuxAnalogIn[i].Checked = control.Settings.DataSource.AuxAnalogChannelsEnabled[i].Item3;
                }
                else
                {
                    checkBoxesAuxAnalogIn[i].Enabled = false;
                    checkBoxesAuxAnalogIn[i].Checked = false;
                }
            }
        }

        /// <summary>
        /// Handles the sample rate and chip layout options.
        /// </summary>
        private void HandleSampleRateAndChipLayoutOptions()
        {
                // Chip count from the device's connectors, plus routing and rate from the
                // settings, decide whether the ExtI32 layout may be chosen and whether the top
                // sample rate is offered.
                int chipCount = DeviceHelper.GetChipCountFromMeaConnectors(control.Settings.DataSource.MEAConnectors);
                enChannelRouting routing = control.Settings.DataSource.ChannelRouting;
                int rate = control.Settings.DataSource.SampleRate;

                // disable combobox items if the MeaDevice supports multiple chips
                // (in that case only passive layouts can be passed)
                if (chipCount > 1)
                {
                    // Above 20000 the ExtI32 layout is removed from every layout combo; the insert
                    // loop below brings it back once the rate drops.
                    if (rate > 20000)
                    {
                        foreach (var combo in comboBoxesMEA)
                        {
                            var index = combo.FindStringExact(enLayout.MEA2100_HS32_ExtI32.ToString());
                            if (index >= 0)
                            {
                                combo.Items.RemoveAt(index);
                            }
                        }
                    }

                    // remove the highest sample rate for the ForceChip1 routing (HW limitation)
                    if (routing == enChannelRouting.ForceChip1)
                    {
                        // Guarded because an earlier call may already have removed the top rate.
                        var idx = comboBoxSampleRate.FindStringExact(PropertyDlgDataAcq.SampleRates.Last());
                        if (idx >= 0)
                        {
                            comboBoxSampleRate.Items.RemoveAt(idx);
                        }
                    }
                }

                // The full layout list per combo slot, with the same LNA rule and the same slots per
                // connector as CreateComboBoxesMEA (two for a DualConnector, none for NoConnector),
                // tells where the ExtI32 entry belongs.
                var layouts = new Dictionary<int, List<enLayout>>();
                for (int i = 0; i < control.DataSource.CurrentDevice.MEAConnectors.Count; i++)
                {
                    var connector = control.DataSource.CurrentDevice.MEAConnectors[i];
                    var connectorLayouts = control.Configuration.GetMEALayouts((int)control.DataSource.CurrentDevice.DeviceID.IdVendor, (int)control.DataSource.CurrentDevice.DeviceID.IdProduct, connector);

                    // MEA2100-HS32_####_StdIF-ExtI32 and -EXT can't be mounted at the Side connector
                    // if LNA is mounted
                    if (connector == enMEAConnector.Connector2 || connector == enMEAConnector.Connector3)
                    {
                        if (control.DataSource.CurrentDevice.MEAConnectors.Contains(enMEAConnector.LNA))
                        {
                            connectorLayouts.Remove(enLayout.MEA2100_HS32_ExtI32);
                        }
                    }
                    int number = connector == enMEAConnector.DualConnector ? 2 : connector == enMEAConnector.NoConnector ? 0 : 1;
                    for (int slot = 0; slot < number; slot++)
                    {
                        layouts.Add(layouts.Count, connectorLayouts);
                    }
                }

                // add 'MEA2100_HS32_ExtI32'-layout option at the right position
                for (int i = 0; i < comboBoxesMEA.Count; i++)
                {
                    // Combo i is checked against the list stored under key i; combos with no key,
                    // or whose list lacks ExtI32, are left alone.
                    if (!layouts.ContainsKey(i) || !layouts[i].Contains(enLayout.MEA2100_HS32_ExtI32))
                    {
                        continue;
                    }

                    if (rate <= 20000 || chipCount < 2)
                    {
                        var combo = comboBoxesMEA[i];
                        var index = combo.FindStringExact(enLayout.MEA2100_HS32_ExtI32.ToString());
                        if (index < 0)
                        {
                            // The entry goes back at its index in the full list, so a combo
                            // holding [A, B] from the list [A, ExtI32, B] becomes [A, ExtI32, B].
                            combo.Items.Insert(layouts[i].FindIndex(layout => layout == enLayout.MEA2100_HS32_ExtI32),
                                enLayout.MEA2100_HS32_ExtI32);
                        }
                    }
                }

            // the highest sample rate stays disabled for the USB 3.0 device
            if ((int)control.DataSource.CurrentDevice.DeviceID.IdProduct != 0xC543)
            {
                // add 50000 again if previously removed
                if (chipCount < 2 || routing != enChannelRouting.ForceChip1)
                {
                    // The top rate is appended again unless the product ID is 0xC543, or
                    // ForceChip1 runs with two or more chips; the existence check keeps it from
                    // appearing twice.
                    if (comboBoxSampleRate.FindStringExact(PropertyDlgDataAcq.SampleRates.Last()) < 0)
                    {
                        comboBoxSampleRate.Items.Add(PropertyDlgDataAcq.SampleRates.Last());
                    }

                }
            }
        }

        #endregion EventHandlers

        #region eventhandlers MEA settings

        /// <summary>
        /// Handles the event when the chip layout ComboBox was changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnChipLayoutChanged(object sender, EventArgs e)
        {
            if (!notifyChipLayoutChange)
            {
                return;
            }

            // The Tag is the 1-based slot number set in CreateComboBoxesMEA, used directly as the
            // MEA ID.
            var currentComboBoxIndex = (int)((ComboBox)sender).Tag;
            
            // No selection or an item that is not an enLayout name ends the handler.
            if (!Enum.TryParse(((ComboBox)sender)?.SelectedItem?.ToString(), out enLayout layout))
                return;

            var fromRouting = control.Settings.DataSource.ChannelRouting;
            var toChip = control.Configuration.GetMEAChip((int)currentDevice.DeviceID.IdVendor, (int)currentDevice.DeviceID.IdProduct, layout);
            var toRouting = toChip.ChannelRouting;

            // disable update if new layout is assigned to same MEA
            if (control.Settings.MEAs.Exist(currentComboBoxIndex) && control.Settings.MEAs[currentComboBoxIndex].MEA.Layout == layout)
            {
                // Reselecting the layout the MEA already has changes nothing.
                return;
            }

            // A routing change affects every slot, so it is wrapped in Start and Stop and ends
            // with UpdateLayouts rebuilding all MEAs; a Standard change without one edits only
            // this MEA.
            var routingChanged = (fromRouting != toRouting);
            if (routingChanged)
                control.Command(enTask.DataAcquisitionSetup, enCommand.Start);

            if (toRouting == enChannelRouting.Standard)
            {
                if (!routingChanged)
                {
                    // Only this MEA's stimulation sites are dropped; after the new layout is set,
                    // both maps take the grid size read back from the MEA.
                    control.RemoveStimulationToolSites(currentComboBoxIndex);
                    control.Settings.MEAs[currentComboBoxIndex].MEA.Layout = layout;
                    control.Settings.MEAs[currentComboBoxIndex].MapFieldPotential.ElectrodeGridColumns = control.Settings.MEAs[currentComboBoxIndex].MEA.GridColumns;
                    control.Settings.MEAs[currentComboBoxIndex].MapFieldPotential.ElectrodeGridRows = control.Settings.MEAs[currentComboBoxIndex].MEA.GridRows;
                    control.Settings.MEAs[currentComboBoxIndex].MapPropagation.ElectrodeGridColumns = control.Settings.MEAs[currentComboBoxIndex].MEA.GridColumns;
                    control.Settings.MEAs[currentComboBoxIndex].MapPropagation.ElectrodeGridRows = control.Settings.MEAs[currentComboBoxIndex].MEA.GridRows;
                }
                else
                {
                    // Switching to Standard from another routing selects this layout in every
                    // combo, or the first item where it is absent; muting keeps these selections
                    // from reentering this handler.
                    notifyChipLayoutChange = false;
                    foreach(var combo in comboBoxesMEA)
                    {
                        combo.SelectedIndex = combo.FindStringExact(layout.ToString());
                        if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
                            combo.SelectedIndex = 0;
                        combo.Enabled = combo.Items.Count > 0;
                    }
                    notifyChipLayoutChange = true;

                    // The ME1500 routings hid follower combos, so going back to Standard shows
                    // them all again.
                    if (fromRouting==enChannelRouting.ME1500_4_ConnectorSet || fromRouting == enChannelRouting.ME1500_8_ConnectorSet)
                    {
                        for (int i = 0; i < comboBoxesMEA.Count; i++)
                        {
                            comboBoxesMEA[i].Visible = true;
                        }
                    }
                }
            }
            else if (toRouting == enChannelRouting.ForceChip1 ||
                     toRouting == enChannelRouting.ForceChip2 ||
                     toRouting == enChannelRouting.ForceChip3 ||
                     toRouting == enChannelRouting.ForceChip4 ||
                     toRouting == enChannelRouting.MEA1060_ExtendedHS16_CO_StgIF16_StgDIF16 ||
                     toRouting == enChannelRouting.MEA1060_Extended9chips ||
                     toRouting == enChannelRouting.MEA1060_Extended16chips ||
                     toRouting == enChannelRouting.MEA1060_16chipsVersion ||
                     toRouting == enChannelRouting.MEA1060_9chipsVersion ||
                     toRouting == enChannelRouting.MEA1060_LNA ||
                     toRouting == enChannelRouting.ME1500_4_ConnectorSet ||
                     toRouting == enChannelRouting.ME1500_8_ConnectorSet)
            {
                // For these routings every combo follows the chosen layout, and a combo lacking it
                // is left unselected and disabled.
                notifyChipLayoutChange = false;

                for (int i = 0; i < comboBoxesMEA.Count; i++)
                {
                    // Visibility uses the zero-based combo index: the 4-set shows i = 0, 2, 4 …,
                    // the 8-set shows i = 0, 4, 8 …, and other routings show all.
                    if ((toRouting == enChannelRouting.ME1500_4_ConnectorSet && i % 2 != 0) ||
                        (toRouting == enChannelRouting.ME1500_8_ConnectorSet && i % 4 != 0))
                    {
                        comboBoxesMEA[i].Visible = false;
                    }
                    else
                    {
                        comboBoxesMEA[i].Visible = true;
                    }
                }

                foreach (var combo in comboBoxesMEA)
                {
                    combo.SelectedIndex = combo.FindStringExact(layout.ToString());
                    if (combo.SelectedIndex == -1)
                    {
                        combo.Enabled = false;
                    }
                    else
                    {
                        combo.Enabled = true;
                    }
                }
                notifyChipLayoutChange = true;
            }

            if(routingChanged)
                UpdateLayouts();

            // UpdateLayouts sets routing per parsed chip, so this assignment after it makes
            // toRouting the final value before the options refresh.
            control.DataSource.ChannelRouting = toRouting;
            HandleSampleRateAndChipLayoutOptions();

            if (routingChanged)
                control.Command(enTask.DataAcquisitionSetup, enCommand.Stop);

        }
        #endregion eventhandlers MEA settings

        #region MyRegion

        /// <summary>
        /// Called when [range changed]. Updates the device-range.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnRangeChanged(object sender, EventArgs e)
        {
            // Stored as the item text; during device switches this handler is detached, so only
            // user choices and the initial selection reach it.
            control.Settings.DataSource.RangeAS = ((ComboBox)sender).SelectedItem.ToString();
        }

        /// <summary>
        /// Called when [sample rate changed]. Sets the device samplerate.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            // The rate is stored first because the refresh reads SampleRate from the settings.
            control.Settings.DataSource.SampleRateAS = ((ComboBox)sender).SelectedItem.ToString();
            HandleSampleRateAndChipLayoutOptions();
        }

        /// <summary>
        /// Called when [check box digital channel checked changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnCheckBoxDigitalChannelCheckedChanged(object sender, EventArgs e)
        {

            // When the system forbids the digital channel the setting is forced off and the box
            // unchecked; unchecking calls this handler again, which finds the box unchecked and
            // stops.
            if (DeviceHelper.IsDigitalChannelAllowed(control.Settings.DataSource.DataAcquisitionSystem))
            {
                control.Settings.DataSource.DigitalChannelEnabled = checkBoxDigitalChannel.Checked;
            }
            else
            {
                control.Settings.DataSource.DigitalChannelEnabled = false;
                if (checkBoxDigitalChannel.Checked)
                    checkBoxDigitalChannel.Checked = false;
            }
        }

        /// <summary>
        /// Called when [check box analog channel checked changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnCheckBoxAnalogChannelCheckedChanged(object sender, EventArgs e)
        {
            // Every box is written, not only the sender, pairing box i with channel key Item1 of
            // entry i; the loop stops at the shorter of the two lists.
            for (int i = 0; i < control.Settings.DataSource.AuxAnalogChannelsEnabled.Count && i < checkBoxesAuxAnalogIn.Count; i++)
            {
                control.Settings.DataSource.SetAuxAnalogChannelEnabled(control.Settings.DataSource.AuxAnalogChannelsEnabled[i].Item1, checkBoxesAuxAnalogIn[i].Checked);
            }
        }

        /// <summary>
        /// Called when [combo box external reference selected index changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnComboBoxExtReferenceSelectedIndexChanged(object sender, EventArgs e)
        {
            // Reverse lookup: the selected display text is matched against the dictionary values
            // and the first matching key is stored; text with no match leaves the setting
            // unchanged.
            foreach (var option in PropertyDlgDataAcq.Me2100ExtReference)
            {
                if (comboBoxExtReference.SelectedItem.ToString().Equals(option.Value))
                {
                    control.Settings.DataSource.Me2100Hs32ReferenceElectrodeSwitch = option.Key;
                    break;
                }
            }
        }

        /// <summary>
        /// Called when [button close click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnButtonCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Texts the box gain leave.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void textBoxGainLeave(object sender, EventArgs e)
        {
            var txt = textBoxGain.Text;
            double gain = 0;
            // On parse failure gain stays 0 and is rejected below; the prompt text does not parse,
            // so leaving the box with the prompt keeps the prompt.
            Double.TryParse(txt, out gain);

            // Rounds to a whole number with halves away from zero: "99.5" gives 100, "0.4" gives
            // 0.
            gain = Math.Round(gain, MidpointRounding.AwayFromZero);

            // After rounding only 1 to 50000 is accepted; 0, negatives or "60000" restore the
            // stored gain, or the red prompt when none is stored.
            if (gain <= 0.001 || gain > 50000)
            {
                if (control.Settings.DataSource.Gain >= 0.001)
                {
                    textBoxGain.ForeColor = System.Drawing.Color.Black;
                    textBoxGain.Text = control.Settings.DataSource.Gain.ToString();
                    return;
                }
                else
                {
                    textBoxGain.ForeColor = System.Drawing.Color.Red;
                    textBoxGain.Text = "Please enter amplifier gain.";
                    return;
                }
            }

            textBoxGain.ForeColor = System.Drawing.Color.Black;
            control.Settings.DataSource.Gain  = gain;
        }

        /// <summary>
        /// Texts the box gain key down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void textBoxGainKeyDown(object sender, KeyEventArgs e)
        {
            // Return applies the value through the same validation as leaving the box, without
            // moving focus.
            if (e.KeyCode == Keys.Return)
                textBoxGainLeave(sender, new EventArgs());
        }

        /// <summary>
        /// Texts the box gain enter.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void textBoxGainEnter(object sender, EventArgs e)
        {
            // Selecting all on enter and double-click lets typing replace the whole value, prompt
            // text included.
            textBoxGain.SelectAll();
        }

        /// <summary>
        /// Texts the box gain double click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void textBoxGainDoubleClick(object sender, EventArgs e)
        {
            textBoxGain.SelectAll();
        }

        #endregion MyRegion
    }
}
