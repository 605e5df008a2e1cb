/*
 * Shows a dialog that lists the headstages reported by a W2100 USB device, marks each one with a
 * firmware status text and a background color, and starts a firmware update for the first selected
 * headstage. On show or refresh, FillListComponents queries the device through
 * ExecuteW2100HSCommand. It then selects every headstage in turn, via GetAdditionalText and
 * SetHeadstage, to read its status, and finally reselects the headstage that was active before.
 * The Update button selects the chosen headstage again and hands control to a
 * CheckForFirmwareUpdate dialog, whose per-entry event is filtered by
 * OverwriteFirmwareEntryEventHandler. The list items and ColorList are kept index-aligned so that
 * DrawItem can paint each row.
 */
namespace Branelor.UsbUpdateNetDll;

using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Usb;
using System.Collections.Generic;

public class W2100HSFirmwareUpdatePrepDlg : Form
{
    /// <summary>
    /// Result of SetHeadstage: Available once the device reports control of the selected headstage,
    /// NotInstalled when the low 16 bits of the ID are all ones, and NotCompatible when polling
    /// runs out.
    /// </summary>
    enum HsNotCompatible { Available, NotCompatible, NotInstalled }
    /// <summary>
    /// Work handed to ExecuteW2100HSCommand, which supplies the device and a function wrapper built
    /// on it, so USB exceptions are caught in one place.
    /// </summary>
    internal delegate void ActWithFunction(CMeaUSBDeviceNet device, CW2100_FunctionNet usbhsFunc);
    /// <summary>
    /// Value held by version_found in OverwriteFirmwareEntryEventHandler when the reported firmware
    /// type matches none of the mapped cases.
    /// </summary>
    private const CFirmwareDestinationNet NoFirmwareDestination = (CFirmwareDestinationNet)64;
    private IUpdateHandler m_updateHandler;

    private System.ComponentModel.IContainer components;
    private Button buttonOk;
    private Button buttonCancel;           // Variable nur der Vollständigkeit halber (wird vom Designer verwendet)

    private Label labelHeadstageDescription;
    private Label labelDescription;
    private Button buttonUpdate;
    private Button buttonDeleteAll;
    private ListBox listComponents2;
    private Button buttonHighlightAll;
    
    private readonly ToolTip toolTipUpdateW2100HS = new ToolTip();
    /// <summary>
    /// Background color per list row, index-aligned with listComponents2.Items; FillListComponents
    /// and OnBtnUpdateClicked update both together, otherwise DrawItem would paint rows with the
    /// wrong color.
    /// </summary>
    private List<Color> ColorList = new List<Color>();
    /// <summary>
    /// Message of the last CUsbExceptionNet caught by ExecuteW2100HSCommand; FillListComponents
    /// shows it as the only list entry when the initial query fails.
    /// </summary>
    private string MessageFromWorker = String.Empty;

    public W2100HSFirmwareUpdatePrepDlg(IUpdateHandler updateHandler)
    {
        m_updateHandler = updateHandler;

        InitializeComponent();

        // The tooltip on buttonOk, which is the button labelled Update, gets shared styling and a
        // text from BranelorUsbUpdateTools.
        BranelorUsbUpdateTools.SetToolTipParameters(this.toolTipUpdateW2100HS);
        this.toolTipUpdateW2100HS.SetToolTip(this.buttonOk, BranelorUsbUpdateTools.GetToolTipString("UpdateHS"));
    }

    private void OnBtnCancelClicked(object Sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Selects the headstage on the device and reports whether it became usable. The selection is
    /// made even for an all-ones ID, so every caller changes the device's selected headstage as a
    /// side effect.
    /// </summary>
    private HsNotCompatible SetHeadstage(CMeaUSBDeviceNet device, uint id)
    {

        CW2100_FunctionNet usbhsFunc = new CW2100_FunctionNet(device);

        UInt32 headstageId = id;

        usbhsFunc.SelectHeadstage(headstageId, 0);

        UInt32 HeadstageType = id & 0xffff;
        UInt32 AllHeadstages = 0xffff;

        // Only the low 16 bits are tested. For example, 0x0001FFFF & 0xFFFF = 0xFFFF, so that ID
        // counts as not installed without any polling.
        if (HeadstageType == AllHeadstages)
            return HsNotCompatible.NotInstalled;

        // Polls up to 20 times with 20 ms pauses, so a headstage that never reports control blocks
        // the UI thread for about 400 ms before NotCompatible is returned.
        for (int n = 0; n != 20; n++)
        {
            System.Threading.Thread.Sleep(20);
            if (usbhsFunc.GetSelectedHeadstageState(0).ControlState)
                return HsNotCompatible.Available;
        }

        return HsNotCompatible.NotCompatible;
    }

    private void OnBtnUpdateClicked(object sender, EventArgs e)
    {
        CMeaUSBDeviceNet device = (CMeaUSBDeviceNet)this.m_updateHandler.GetDevice();

        HsNotCompatible updateErrorCode;

        // With no headstage row selected, the 0xffff ID is passed, which SetHeadstage always maps
        // to NotInstalled, so the no-headstage message below is shown.
        if (this.listComponents2.SelectedItems.Count == 0 || this.listComponents2.SelectedItems[0].GetType() != typeof(HeadstageIDTypeObject))
        {
            updateErrorCode = this.SetHeadstage(device, 0xffff);
        }
        else
        {
            updateErrorCode = this.SetHeadstage(device, ((HeadstageIDTypeObject)this.listComponents2.SelectedItems[0]).IdType.ID);
        }

        if (updateErrorCode == HsNotCompatible.Available)
        {
            string path = this.m_updateHandler.GetPath();

            using (CheckForFirmwareUpdate checkDialog = new CheckForFirmwareUpdate(device))
            {
                // The cast holds because Available can only come from the else branch above, where
                // the first selected item was checked to be a HeadstageIDTypeObject.
                HeadstageIDTypeObject head_obj = (HeadstageIDTypeObject)this.listComponents2.SelectedItems[0];

                checkDialog.PrepareForFirmwareUpdateEvent += this.m_updateHandler.PrepareForFirmwareUpdateEventHandler;
                // Each firmware entry passes through OverwriteFirmwareEntryEventHandler, which may
                // hide it or replace its versions, before the update dialog uses it.
                checkDialog.OverwriteFirmwareEntryEvent += (s, oe) => this.OverwriteFirmwareEntryEventHandler(s, oe);
                checkDialog.PrepareDialogEvent += this.m_updateHandler.PrepareDialogEventHandler;

                checkDialog.SetFirmwarePath(path);

                try
                {
                    checkDialog.GetNewFirmwareFromIniFile(BranelorUsbUpdateTools.GetExeName());
                    checkDialog.ShowAllButton = true;
                    checkDialog.DoFirmwareUpdate(false, BranelorUsbUpdateTools.GetMessageString("HeadStageCaption") + new HeadstageIDTypeObject(head_obj.IdType));

                    // After the update, the status text and color are recomputed through
                    // GetAdditionalText, which selects the headstage again. The object is
                    // reassigned into Items so the row is refreshed, its color slot is replaced,
                    // and the row is deselected.
                    if (this.listComponents2.SelectedItems.Count != 0)
                    {
                        Color updateColor;
                        head_obj.AdditionalText = this.GetAdditionalText(device, head_obj.IdType.ID, out updateColor);
                        this.listComponents2.Items[this.listComponents2.SelectedIndices[0]] = head_obj;
                        this.ColorList[this.listComponents2.SelectedIndices[0]] = updateColor;
                        this.listComponents2.SelectedItems.Remove(this.listComponents2.SelectedItems[0]);
                    }
                }
                catch (Exception exception)
                {
                    // Any exception from reading the ini file or running the update is shown in
                    // full, stack trace included, and the dialog stays open.
                    MessageBox.Show(exception.ToString(), BranelorUsbUpdateTools.GetMessageString("ErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
        else
        {
            MessageBox.Show(BranelorUsbUpdateTools.GetMessageString("NoUSBHSConnected"));
        }
    }

    /// <summary>
    /// Runs for each firmware entry offered by the update dialog. From the headstage's PIC and FPGA
    /// type codes and its board type, it decides which entries are shown and whether an entry's
    /// versions are replaced. picType 0, picType 1 and all other values take three separate
    /// branches.
    /// </summary>
    private void OverwriteFirmwareEntryEventHandler(IUpdateHandler updateHandler, FirmwareCodeEntry e)
    {
        CW2100_FunctionNet usbhsFunc = new CW2100_FunctionNet(updateHandler.GetDevice());
        HeadStageIDTypeState selectedHeadstage = usbhsFunc.GetSelectedHeadstageState(0);

        UInt32 fpgaType, picType;

        picType = usbhsFunc.GetPicFirmwareType(0);
        fpgaType = 0;
        
        // Determine type of headstage
        try
        {
            // A failure to read the FPGA type is ignored and leaves fpgaType at 0, which maps to
            // no destination in the picType 1 branch.
            fpgaType = usbhsFunc.GetFPGAFirmwareType(0);
        }
        catch { }
        CFirmwareDestinationNet destinationSelectedHSController;
        CFirmwareDestinationNet version_found;

        // For picType 0, exactly one FPGA destination stays visible, chosen by board type; every
        // other entry is hidden and no versions are rewritten.
        if (picType == 0)
        {
            // pty-hs, rev0
            if (selectedHeadstage.IdType.TypeValue == (uint)HEADSTAGE_ID_TYPE_FLAG.BOARDTYPE_32ST_PTY_HS_REV0)
            {
                if (e.destinationcode != CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS_32)
                {
                    e.show = false;
                }
                return; // else show everything
            }
            // mea2100-hs / 2x16HACKATON
            else if ((selectedHeadstage.IdType.TypeValue & 0xFF0F) == (uint)HEADSTAGE_ID_TYPE_FLAG.BOARDTYPE_16ST_MEA2100_HS_REV0
                    || (selectedHeadstage.IdType.TypeValue & 0xFF0F) == (uint)HEADSTAGE_ID_TYPE_FLAG.BOARDTYPE_16ST_MEA2100_HS_PTY_REV0)
            {
                if (e.destinationcode != CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS_HACKATON)
                {
                    e.show = false;
                }
                return; // else show everything
            }
            // pty-hs-512, rev0
            else
            {
                if (e.destinationcode != CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS)
                {
                    e.show = false;
                }
                return; // else show everything
            }
        } else if (picType == 1)
        {
            // overwrite CFIRM_DEST_PIC_LP2F_32STHS and CFIRM_DEST_PIC_LP2F_64STHS with headstage firmware version
            if (e.destinationcode != CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS &&
                e.destinationcode != CFirmwareDestinationNet.CFIRM_DEST_PIC_LP2F_32STHS &&
                e.destinationcode != CFirmwareDestinationNet.CFIRM_DEST_PIC_LP2F_64STHS &&
                e.destinationcode != CFirmwareDestinationNet.CFIRM_DEST_PIC_LP2F_LARGE3D &&
                e.destinationcode != CFirmwareDestinationNet.CFIRM_DEST_PIC_LP2F_MEA1K)
            {
                e.show = false;
                return;
            }

            // Only the FPGA entry and the four controller entries pass the check above; the FPGA
            // entry is left as it is.
            if (e.destinationcode == CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS)
                return; // else show everything

            // find appropiate value
            destinationSelectedHSController = CFirmwareDestinationNet.CFIRM_DEST_PIC_LP2F_32STHS;

            // The masked board type picks the controller destination expected for this headstage;
            // with no match it stays 32STHS.
            if ((selectedHeadstage.IdType.TypeValue & 0xEF00) == (uint)HEADSTAGE_ID_TYPE_FLAG.BOARDTYPE_32ST_MEA2100_HS_REV4)
                destinationSelectedHSController = CFirmwareDestinationNet.CFIRM_DEST_PIC_LP2F_64STHS;
            else if ((selectedHeadstage.IdType.TypeValue & 0xEE00) == (uint)HEADSTAGE_ID_TYPE_FLAG.BOARDTYPE_64ST_MEA2100_HS_REV0)
                destinationSelectedHSController = CFirmwareDestinationNet.CFIRM_DEST_PIC_LP2F_LARGE3D;
            else if ((selectedHeadstage.IdType.TypeValue & 0xEF00) == (uint)HEADSTAGE_ID_TYPE_FLAG.BOARDTYPE_64ST_MEA2100_HS_REV1)
                destinationSelectedHSController = CFirmwareDestinationNet.CFIRM_DEST_PIC_LP2F_MEA1K;
            
            
            version_found = NoFirmwareDestination;

            // fpgaType 1 to 4 names the controller firmware the headstage reports. For example,
            // fpgaType 2 gives 64STHS, while 0, which is also the result of a failed read, keeps
            // the placeholder.
            if (fpgaType == 1)
                version_found = CFirmwareDestinationNet.CFIRM_DEST_PIC_LP2F_32STHS;
            else if (fpgaType == 2)
                version_found = CFirmwareDestinationNet.CFIRM_DEST_PIC_LP2F_64STHS;
            else if (fpgaType == 3)
                version_found = CFirmwareDestinationNet.CFIRM_DEST_PIC_LP2F_LARGE3D;
            else if (fpgaType == 4)
                version_found = CFirmwareDestinationNet.CFIRM_DEST_PIC_LP2F_MEA1K;


            // When reported and expected firmware agree, only the FPGA entry and that controller
            // entry are shown, with their versions untouched.
            if (destinationSelectedHSController == version_found)
            {
                if (e.destinationcode != CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS && e.destinationcode != version_found)
                {
                    e.show = false;
                }
                return; // else show everything
            }

            // On a mismatch, the expected controller entry keeps only its file version, with the
            // device version zeroed. The reported firmware's entry shows the device version read
            // from the expected destination. Example: expected 32STHS and fpgaType 2 give a 32STHS
            // row showing the file and a 64STHS row showing the device version; the other
            // controller rows are hidden.
            if (e.destinationcode == destinationSelectedHSController)
            {
                // Versions of zip-file only,overwrite functionality
                e.version = 0;
                e.versionstatus = 0;
                return;
            }

            if (e.destinationcode == version_found)
            {
                // Versions of headstage, overwrite functionality
                try
                {
                    e.version = updateHandler.GetDevice().GetFirmwareVersion(destinationSelectedHSController);
                    e.versionstatus = 0;
                }
                catch (CUsbExceptionNet exception)
                {
                    // On a USB error, the status code is kept in versionstatus and version is left
                    // as it was.
                    e.versionstatus = exception.Status;
                }
                // No effect, because only files/versions can be deleted
                e.overwrite_updateneeded = true;
                e.updateneeded = false;
                e.fileversion = 0;
                return;
            }

            // Controller entries that match neither the expected nor the reported firmware are
            // hidden.
            e.show = false;
            return;
        } else
        {
            // Determine FPGA type
            CFirmwareDestinationNet destinationFPGA = CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS_32;
            // Other picType values follow the same scheme with FPGA destinations. The board type
            // picks the expected FPGA destination, MEA2100HS_32 by default, and picType 2 to 4
            // names the reported one; there is no prefilter, so unrelated entries are hidden at
            // the end.
            if ((selectedHeadstage.IdType.TypeValue & 0xFF0F) == (uint)HEADSTAGE_ID_TYPE_FLAG.BOARDTYPE_16ST_MEA2100_HS_REV0
                    || (selectedHeadstage.IdType.TypeValue & 0xFF0F) == (uint)HEADSTAGE_ID_TYPE_FLAG.BOARDTYPE_16ST_MEA2100_HS_PTY_REV0)
                destinationFPGA = CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS_HACKATON;
            else if ((selectedHeadstage.IdType.TypeValue & 0xFE00) == (uint)HEADSTAGE_ID_TYPE_FLAG.BOARDTYPE_64ST_MEA2100_HS_REV0)
                destinationFPGA = CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS_LARGE3D;

            version_found = NoFirmwareDestination;

            if (picType == 2)
                version_found = CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS_32;
            else if (picType == 3)
                version_found = CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS_HACKATON;
            else if (picType == 4)
                version_found = CFirmwareDestinationNet.CFIRM_DEST_FPGA_MEA2100HS_LARGE3D;


            // On agreement, only that FPGA entry is shown; for example, a board type matching the
            // HACKATON mask with picType 3 keeps just the HACKATON entry.
            if (destinationFPGA == version_found)
            {
                if (e.destinationcode != version_found)
                {
                    e.show = false;
                }
                return; // else show everything
            }

            if (e.destinationcode == destinationFPGA)
            {
                // Versions of zip-file only,overwrite functionality
                e.version = 0;
                e.versionstatus = 0;
                return;
            }

            if (e.destinationcode == version_found)
            {
                // Versions of headstage, overwrite functionality
                try
                {
                    e.version = updateHandler.GetDevice().GetFirmwareVersion(destinationFPGA);
                    e.versionstatus = 0;
                }
                catch (CUsbExceptionNet exception)
                {
                    e.versionstatus = exception.Status;
                }
                // No effect, because only files/versions can be deleted
                e.overwrite_updateneeded = true;
                e.updateneeded = false;
                e.fileversion = 0;
                return;
            }

            e.show = false;
            return;

        }
    }

    /// <summary>
    /// Runs the delegate against a new function wrapper on the handler's device and returns true
    /// only if it completes. A caught CUsbExceptionNet has its message saved to MessageFromWorker,
    /// and throwException only decides whether a message box shows the status; nothing is rethrown.
    /// Other exception types propagate to the caller.
    /// </summary>
    internal bool ExecuteW2100HSCommand(ActWithFunction updateDelegate, bool throwException)
    {
        CMeaUSBDeviceNet device = (CMeaUSBDeviceNet)this.m_updateHandler.GetDevice();
        CW2100_FunctionNet usbhsFunc = new CW2100_FunctionNet(device);
        bool functionDone = false;

        try
        {
            updateDelegate(device, usbhsFunc);
            functionDone = true;
        }
        catch (CUsbExceptionNet exception)
        {
            this.MessageFromWorker = exception.Message;
            if (throwException)
                MessageBox.Show(BranelorUsbUpdateTools.GetMessageString("USBHSNotAvailable") + exception.Status.ToString(w2100_hs_messages.HSStatus) + ") - " + exception.Message);
        }

        return functionDone;
    }

    /// <summary>
    /// Rebuilds the list from the device. The first call reads the available headstages and the
    /// currently selected one; if it fails, the list shows only the saved error message.
    /// </summary>
    private void FillListComponents()
    {
        HeadStageIDType[] headstages = new HeadStageIDType[0];
        HeadStageIDTypeState selectedHeadstage = null;

        if (this.ExecuteW2100HSCommand((dev, usbhsFunc) => { 
                headstages = usbhsFunc.GetAvailableHeadstages(30); 
                selectedHeadstage = usbhsFunc.GetSelectedHeadstageState(0); }, false) == true)
        {
            bool insertCurrent = true;

            // The selected headstage is appended when the device list lacks it, unless its ID is
            // 0xffff.
            foreach (HeadStageIDType head in headstages)
                if (head.ID == selectedHeadstage.IdType.ID)
                    insertCurrent = false;

            if (insertCurrent && selectedHeadstage.IdType.ID != 0xffff)
            {
                Array.Resize(ref headstages, headstages.Length + 1);
                headstages[headstages.Length - 1] = selectedHeadstage.IdType;
            }

            this.listComponents2.Items.Clear();
            this.ColorList.Clear();

            // Sorting comes before items and colors are added, so both lists share one order.
            Array.Sort(headstages);

            foreach (HeadStageIDType head in headstages)
            {
                HeadstageIDTypeObject head_obj = new HeadstageIDTypeObject(head);

                // DoEvents lets the dialog repaint between the per-headstage calls, each of which
                // may poll for about 400 ms in SetHeadstage.
                Application.DoEvents();
                Color updateColor = Color.Blue;

                // GetAdditionalText selects each headstage in turn. If it throws a USB error, the
                // row is still added, with whatever text and color were set by then.
                this.ExecuteW2100HSCommand((dev, usbhsFunc) => head_obj.AdditionalText = this.GetAdditionalText(dev, head_obj.IdType.ID, out updateColor), false);

                Application.DoEvents();
                this.listComponents2.Items.Add(head_obj);
                this.ColorList.Add(updateColor);
            }

            // An empty device list becomes a single string item, which ListClick and the Update
            // button treat as no headstage because it is not a HeadstageIDTypeObject.
            if (this.listComponents2.Items.Count == 0)
            {
                this.listComponents2.Items.Add(BranelorUsbUpdateTools.GetMessageString("NoHeadStageAvailable"));
                this.ColorList.Add(SystemColors.Window);
            }

            // Reselects the headstage that was active before the loop switched through every
            // entry.
            this.ExecuteW2100HSCommand((dev, usbhsFunc) => usbhsFunc.SelectHeadstage((uint)selectedHeadstage.IdType.ID, 0), false);
        }
        else
        {
            this.listComponents2.Items.Clear();
            this.listComponents2.Items.Add(this.MessageFromWorker);
        }
    }

    /// <summary>
    /// Builds a row suffix and a color for one headstage by selecting it with SetHeadstage.
    /// Available yields " - status -" with the color from the update-needed check against the
    /// handler's firmware path. NotCompatible yields a fixed message, and NotInstalled yields an
    /// empty string; both keep the Window color.
    /// </summary>
    private string GetAdditionalText(CMeaUSBDeviceNet device, uint headstageID, out Color colorFirmwareUpdateNeeded)
    {
        Color Window = SystemColors.Window;
        colorFirmwareUpdateNeeded = Window;

        string additionalText = String.Empty;

        HsNotCompatible statusCode = this.SetHeadstage(device, headstageID);

        switch (statusCode)
        {
            case HsNotCompatible.Available:
                BranelorUsbUpdateTools.FirmwareHSUpdateNeededEnum hsUpdateNeeded = BranelorUsbUpdateTools.GetFirmwareHSUpdateNeeded(device, this.m_updateHandler.GetPath(), 0); 
                additionalText = " - " + BranelorUsbUpdateTools.GetStringAndColorFromFirmwareHSUpdateNeededEnum(hsUpdateNeeded, out colorFirmwareUpdateNeeded) + " -";
                break;
            case HsNotCompatible.NotCompatible:
                additionalText = BranelorUsbUpdateTools.GetMessageString("NotCompatible2");
                break;
        }

        return additionalText;
    }

    private void ListClick(object sender, EventArgs e)
    {
        // The label shows the first selected item only when it is a headstage object; string rows
        // reset the prompt.
        if (this.listComponents2.SelectedItems.Count != 0 && this.listComponents2.SelectedItems[0].GetType() == typeof(HeadstageIDTypeObject))
            this.labelDescription.Text = this.listComponents2.SelectedItems[0].ToString();
        else
            this.labelDescription.Text = "Please select a device";
    }

    private void OnBtnSelectAllClick(object sender, EventArgs e)
    {
        // MultiSimple selection mode lets every index be added one at a time.
        for (int index = 0; index < this.listComponents2.Items.Count; index++)
            this.listComponents2.SelectedIndices.Add(index);
    }

    private void OnBtnClearSelect2Click(object sender, EventArgs e)
    {
        for (int index = 0; index < this.listComponents2.Items.Count; index++)
            this.listComponents2.SelectedIndices.Remove(index);
    }

    private void OnShown(object sender, EventArgs e)
    {
        IUpdateHandler updateHandler = this.m_updateHandler;
        Form userDialog = this;

        // The handler prepares the form before the device is queried.
        updateHandler.PrepareDialogEventHandler(userDialog);

        // The Update button stays disabled while the list is filled, so a click processed during
        // DoEvents cannot start an update while headstages are being switched.
        buttonOk.Enabled = false;
        this.FillListComponents();
        buttonOk.Enabled = true;
    }

    private void OnBtnListRefreshClick(object sender, EventArgs e)
    {
        Button btn = this.buttonOk;
        btn.Enabled = false;

        this.FillListComponents();
        buttonOk.Enabled = true;
    }

    private void DrawItem(object sender, DrawItemEventArgs e)
    {
        Color Window = SystemColors.Window;
        Color bgrColor = Window;

        // Rows past the end of ColorList fall back to the Window color.
        if (e.Index < this.ColorList.Count)
            bgrColor = this.ColorList[e.Index];

        // Selected rows are painted with each RGB channel inverted; for example, Blue (0,0,255)
        // becomes (255,255,0).
        if ((e.State & DrawItemState.Selected) != 0)
            bgrColor = Color.FromArgb(255, 255 - bgrColor.R, 255 - bgrColor.G, 255 - bgrColor.B);

        Brush bgrBrush = new SolidBrush(bgrColor);
        e.Graphics.FillRectangle(bgrBrush, e.Bounds);

        Brush fgrBrush = new SolidBrush(e.ForeColor);
        // The row text comes from the item's ToString and is drawn over the painted background.
        e.Graphics.DrawString(this.listComponents2.Items[e.Index].ToString(), e.Font, fgrBrush, e.Bounds, StringFormat.GenericDefault);
    }

    /// <summary>
    /// Clean up all resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    #region Windows Forms Designer generated code

    /// <summary>
    /// This method is required for Windows Forms designer support.
    /// Do not change the method contents inside the source code editor. The Forms designer might
    /// not be able to load this method if it was changed manually.
    /// </summary>
    private void InitializeComponent()
    {
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelHeadstageDescription = new System.Windows.Forms.Label();
            this.labelDescription = new System.Windows.Forms.Label();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.buttonDeleteAll = new System.Windows.Forms.Button();
            this.listComponents2 = new System.Windows.Forms.ListBox();
            this.buttonHighlightAll = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point(358, 310);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 0;
            this.buttonOk.Text = "Update";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.OnBtnUpdateClicked);
            
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(277, 310);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.OnBtnCancelClicked);
            // 
            // labelHeadstageDescription
            // 
            this.labelHeadstageDescription.AutoSize = true;
            this.labelHeadstageDescription.Location = new System.Drawing.Point(12, 9);
            this.labelHeadstageDescription.Name = "labelHeadstageDescription";
            this.labelHeadstageDescription.Size = new System.Drawing.Size(196, 13);
            this.labelHeadstageDescription.TabIndex = 7;
            this.labelHeadstageDescription.Text = "Available Headstages";
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDescription.Location = new System.Drawing.Point(12, 279);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(125, 14);
            this.labelDescription.TabIndex = 11;
            this.labelDescription.Text = "Please select a device";
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Location = new System.Drawing.Point(15, 243);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(75, 23);
            this.buttonUpdate.TabIndex = 12;
            this.buttonUpdate.Text = "Select All";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.OnBtnSelectAllClick);
            // 
            // buttonDeleteAll
            // 
            this.buttonDeleteAll.Location = new System.Drawing.Point(96, 243);
            this.buttonDeleteAll.Name = "buttonDeleteAll";
            this.buttonDeleteAll.Size = new System.Drawing.Size(75, 23);
            this.buttonDeleteAll.TabIndex = 13;
            this.buttonDeleteAll.Text = "Clear Select";
            this.buttonDeleteAll.UseVisualStyleBackColor = true;
            this.buttonDeleteAll.Click += new System.EventHandler(this.OnBtnClearSelect2Click);
            // 
            // listComponents2
            // 
            this.listComponents2.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.listComponents2.FormattingEnabled = true;
            this.listComponents2.HorizontalScrollbar = true;
            this.listComponents2.Location = new System.Drawing.Point(15, 25);
            this.listComponents2.Name = "listComponents2";
            this.listComponents2.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.listComponents2.Size = new System.Drawing.Size(418, 212);
            this.listComponents2.TabIndex = 14;
            this.listComponents2.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.DrawItem);
            this.listComponents2.SelectedIndexChanged += new System.EventHandler(this.ListClick);
            // 
            // buttonHighlightAll
            // 
            this.buttonHighlightAll.Location = new System.Drawing.Point(358, 243);
            this.buttonHighlightAll.Name = "buttonHighlightAll";
            this.buttonHighlightAll.Size = new System.Drawing.Size(75, 23);
            this.buttonHighlightAll.TabIndex = 15;
            this.buttonHighlightAll.Text = "Refresh";
            this.buttonHighlightAll.UseVisualStyleBackColor = true;
            this.buttonHighlightAll.Click += new System.EventHandler(this.OnBtnListRefreshClick);
            // 
            // W2100HSFirmwareUpdatePrepDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(445, 339);
            this.Controls.Add(this.buttonHighlightAll);
            this.Controls.Add(this.listComponents2);
            this.Controls.Add(this.buttonDeleteAll);
            this.Controls.Add(this.buttonUpdate);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.labelHeadstageDescription);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "W2100HSFirmwareUpdatePrepDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "W2100HS Firmware Update";
            this.Shown += new System.EventHandler(this.OnShown);
            this.ResumeLayout(false);
            this.PerformLayout();

    }

    #endregion
}
