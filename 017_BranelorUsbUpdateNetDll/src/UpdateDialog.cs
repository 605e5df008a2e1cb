/*
 * Shows a dialog that lists the firmware targets an update handler reports, with the device
 * version and file version for each, and flashes either one target or every target that needs it.
 * When the dialog is shown, the handler's dictionary is refreshed, UpdateListBox builds one row
 * per shown entry, and in automatic mode DoUpgrade starts at once. Every flash goes through
 * UpdateOne, which disconnects the device, writes the file through the factory with status and
 * progress callbacks, and reconnects with retries. After each flash the handler's dictionary must
 * be refreshed before UpdateListBox runs, because rows and button states are rebuilt from it. The
 * flags upgradeInProgress, upgradeMode and noRideFill are shared state that decide whether closing
 * is allowed and which buttons are enabled or visible.
 */
using System;
using System.Collections.Generic;
using Branelor.Usb;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace Branelor.UsbUpdateNetDll
{
  /// <summary cref="UpdateDialog">
  /// This is the main Window of the firmware update dll.
  /// With this window you can see available firmware updates, do updates
  /// and review the firmware versions of all connected USB devices.
  /// The only parameter is an IUpdateHandler, which will give the address
  /// of a CBranelorUsbNet instance and the path to the latest firmware versions.
  /// </summary>
  public class UpdateDialog : System.Windows.Forms.Form
  {
    /// <summary>
    /// Designer sizes captured in the constructor; UpdateListBox adds (ShowCount - 1) * 25 pixels
    /// to each, so the captured values must stay the single-row base.
    /// </summary>
    int listBoxHeight;
    int panel1Y;
    int panel2Y;
    int startClientHeight;
    /// <summary>
    /// Background of the designer row button, used for version labels that get neither yellow nor
    /// lime.
    /// </summary>
    Color standardColor;
    /// <summary>
    /// True only while UpdateOne runs between disconnect and the end of reconnecting;
    /// UpdateDialogFormClosing cancels any close while it is set.
    /// </summary>
    bool upgradeInProgress = false;
    /// <summary>
    /// Set by SetAutomatic; it makes the Shown handler run DoUpgrade, hides per-row buttons and
    /// Panel2, and keeps Close disabled in UpdateListBox.
    /// </summary>
    bool upgradeMode = false;
    /// <summary>
    /// True only while buttonDoUpdateClicked runs DoUpgrade, so the UpdateListBox calls made
    /// between targets keep row buttons and Close disabled.
    /// </summary>
    bool noRideFill = false;
    /// <summary>
    /// Maps each shown destination code to its row index; rebuilt by every UpdateListBox and read
    /// by DoUpgrade to find a target's button and status label.
    /// </summary>
    Dictionary<CFirmwareDestinationNet, int> destinationItemMapping = new Dictionary<CFirmwareDestinationNet, int>();
    
    /// <summary>
    /// One entry per shown row; index 0 always wraps the designer controls, and the array stays
    /// null until UpdateListBox sees ShowCount above zero.
    /// </summary>
    GuiFirmwareEntry[] guiEntries = null;
    IUpdateHandler updateHandler = null;
    /// <summary>
    /// When true, UpdateListBox shows Panel2 with the update-all button, unless automatic mode
    /// hides it again.
    /// </summary>
    public bool ShowAllButton = false;    

    /// <summary>
    /// A Forms timer ticks only when the message loop runs, so during a flash its ticks arrive
    /// through the Application.DoEvents calls in the status and progress callbacks.
    /// </summary>
    System.Windows.Forms.Timer dotTimer = new System.Windows.Forms.Timer();

    // variables for animation
    private const int animationMaxDots     = 25;
    /// <summary>
    /// Cycles 0 to 4 in DotTimerCallBack and is reset to 0 before each target in DoUpgrade.
    /// </summary>
    private       int animationCurrentDots = 0;

    /// <summary>
    /// Create a dialog box.
    /// </summary>
    /// <param name="updateHandler">The update handler created by the user.</param>
    public UpdateDialog(IUpdateHandler updateHandler)
    {
      this.updateHandler = updateHandler;
      // The handler's UpdateEvent re-reads the dictionary and redraws the rows through
      // UpdateEventHandlerFunction.
      updateHandler.UpdateEvent += new Update(UpdateHandlerEventFunction);

      InitializeComponent();
      progressFileName.Text = "";
      infoLabel.Text = "";
      // Taken right after InitializeComponent, so these are single-row designer values; taking
      // them after a redraw would add the row growth twice.
      listBoxHeight = listBox.Size.Height;
      panel1Y = Panel1.Location.Y;
      panel2Y = Panel2.Location.Y;
      startClientHeight = ClientSize.Height;
      standardColor = upgradeButton.BackColor;

      // init dot-Animation
      dotTimer.Tick += new EventHandler(DotTimerCallBack);
      // 200 ms per tick; with the five-step cycle in DotTimerCallBack, the status text shows for
      // four ticks (800 ms) and is blank for one (200 ms).
      dotTimer.Interval = 200;
    }

    private void UpdateHandlerEventFunction()
    {
      this.updateHandler.UpdateDictionary();

      // update possible now
      UpdateListBox();
    }

    /// <summary>
    /// The Shown handler reads upgradeMode to decide whether to start DoUpgrade, so this must be
    /// called before the dialog is shown for the automatic start to happen.
    /// </summary>
    public void SetAutomatic()
    {
      upgradeMode = true;
    }

    public void SetCaption(string caption)
    {
      this.Text = caption;
    }

    /// <summary>
    /// Writes to the label at the top of the dialog, which the constructor clears.
    /// </summary>
    public void SetText(string text)
    {
      progressFileName.Text = text;
    }

    /// <summary>
    /// Locks Close, every row button and the update-all button before a flash; the next
    /// UpdateListBox sets them again from the current state.
    /// </summary>
    private void DisableButtons()
    {
      buttonClose.Enabled = false;
    
      if (guiEntries != null)
      {
        foreach (GuiFirmwareEntry entry in guiEntries)
        {
          entry.updatebutton.Enabled = false;
        }
      }
      button2_DoUpdate.Enabled = false;
    }

    private void UpdateListBox()
    {
      // Rows are allocated from ShowCount and filled, in enumeration order, only for entries whose
      // show flag is set.
      FirmwareCodeListDictionary fw = updateHandler.GetFirmwareListDictionary();

      // statistic for update mode
      int OpenItemCount = 0;

      // With ShowCount 0 the rows are left as they are, but the layout below still uses (0 - 1) *
      // 25, so the group box becomes 64 - 25 = 39 pixels high.
      if (fw.ShowCount > 0)
      {
        // Make number of lines to display fit
        if (this.guiEntries != null && this.guiEntries.Length != fw.ShowCount)
        {
          // First item always exists
          for (int i = 1; i < guiEntries.Length; i++)
          {
            GuiFirmwareEntry gfe = guiEntries[i];
            this.listBox.Controls.Remove(gfe.productLable);
            this.listBox.Controls.Remove(gfe.deviceVersionLabel);
            this.listBox.Controls.Remove(gfe.versionStatusLabel);
            this.listBox.Controls.Remove(gfe.fileVersionLabel);
            this.listBox.Controls.Remove(gfe.updatebutton);
            this.listBox.Controls.Remove(gfe.status);
            gfe.productLable.Dispose();
            gfe.deviceVersionLabel.Dispose();
            gfe.versionStatusLabel.Dispose();
            gfe.fileVersionLabel.Dispose();
            gfe.updatebutton.Dispose();
            gfe.status.Dispose();
          }
          guiEntries = null;
        }

        if (this.guiEntries == null)
        {
          this.guiEntries = new GuiFirmwareEntry[fw.ShowCount];

          // Row 0 reuses the designer controls so the template keeps its place and handlers.
          GuiFirmwareEntry item = new GuiFirmwareEntry();
          item.productLable = productName;
          item.deviceVersionLabel = hardwareVersion;
          item.versionStatusLabel = versionStatus;
          item.fileVersionLabel = firmwareVersion;
          item.updatebutton = upgradeButton;
          item.status = status;
          guiEntries[0] = item;

          // Each extra row is a clone placed 25 pixels lower per index; for row 2 the product
          // label moves from Y 27 to 77.
          for (int i = 1; i < fw.ShowCount; i++)
          {
            item = new GuiFirmwareEntry();
            item.productLable = AddLabel(productName, i);
            item.deviceVersionLabel = AddLabel(hardwareVersion, i);
            item.versionStatusLabel = AddLabel(versionStatus, i);
            item.fileVersionLabel = AddLabel(firmwareVersion, i);
            item.updatebutton = AddButton(upgradeButton, i);
            item.status = AddLabel(status, i);
            guiEntries[i] = item;
          }
        }

        // Cleared so the lookup matches only the rows filled in this pass.
        this.destinationItemMapping.Clear();

        int j = 0;
        foreach (KeyValuePair<CFirmwareDestinationNet, FirmwareCodeEntry> kvp in fw)
        {
          if (kvp.Value.show)
          {
            GuiFirmwareEntry guiEntry = guiEntries[j];
            FirmwareCodeEntry currentEntry = kvp.Value;

            // Setup dict-list lookup
            destinationItemMapping.Add(currentEntry.destinationcode, j);

            // Yellow when the device version is below the file version, lime when equal or above,
            // and only when the file is valid, versionstatus is 0 and fileversion is nonzero; for
            // example, device 5 with file 7 gives yellow and "New version".
            System.Drawing.Color versioncolor = standardColor;
          
            if (currentEntry.filevalid && 
                currentEntry.versionstatus == 0 &&
                currentEntry.fileversion != 0)
            {
              if (currentEntry.version < currentEntry.fileversion)
              {
                versioncolor = Color.Yellow;
              }
              else
              {
                versioncolor = Color.Lime;
              }
            }

            // Set references in gui
            guiEntry.updatebutton.Tag = currentEntry;          

            // The friendly name is used only when it is non-null and non-empty; otherwise the raw
            // destination name is shown.
            if (currentEntry.nice_destinationname != null &&
              currentEntry.nice_destinationname != "")
            {
              guiEntry.productLable.Text = currentEntry.nice_destinationname;
            }
            else
            {
              guiEntry.productLable.Text = currentEntry.destinationname;
            }

            // set device version
            if (currentEntry.versionstatus == 0)
            {
              guiEntry.deviceVersionLabel.Text = DriverVersionNet.FormatVersion(currentEntry.version);
            }
            else
            {
              guiEntry.deviceVersionLabel.Text = "Invalid";
            }
            guiEntry.deviceVersionLabel.BackColor = versioncolor;

            // Writes versionstatus 1 into the shared entry when fileversion is 0, so the
            // automatic-mode Success test below treats that entry as not valid.
            if (currentEntry.versionstatus != 0 || // state of dll is wrong
                currentEntry.fileversion == 0)     // wrong value from firmware.ini
            {
              currentEntry.versionstatus = 1;
              // When the status was 0 but fileversion is 0, the formatted version shown above is
              // replaced by "Invalid" only if the device version is also 0.
              if (currentEntry.version == 0)
              {
                guiEntry.deviceVersionLabel.Text = "Invalid";
              }
              guiEntry.versionStatusLabel.Text = "";
              guiEntry.fileVersionLabel.Visible = false;
            }
            else if (currentEntry.version >= currentEntry.fileversion)
            {
              guiEntry.versionStatusLabel.Text = "Up to date";
              guiEntry.fileVersionLabel.Visible = false;
            }
            else
            {
              guiEntry.versionStatusLabel.Text = "New version";
              guiEntry.fileVersionLabel.Text = DriverVersionNet.FormatVersion(currentEntry.fileversion);
              guiEntry.fileVersionLabel.Visible = true;
              guiEntry.fileVersionLabel.BackColor = versioncolor;
            }

            // A row button is enabled only for entries flagged updateneeded while no batch runs;
            // OpenItemCount counts them and decides the update-all button.
            if (currentEntry.updateneeded && !noRideFill)
            {
              guiEntry.updatebutton.Enabled = true;
              OpenItemCount++;
            }
            else
            {
              guiEntry.updatebutton.Enabled = false;
            }

            // In automatic mode row buttons are hidden, and "Success" shows only for entries that
            // need no update, have versionstatus 0 and a valid file.
            if (upgradeMode)
            {
              guiEntry.updatebutton.Visible = false;
              if (!currentEntry.updateneeded && currentEntry.versionstatus == 0 && currentEntry.filevalid)
              {
                guiEntry.status.Text = "Success";
              }
              else
              {
                guiEntry.status.Text = "";
              }
            }
            else
            {
              guiEntry.updatebutton.Visible = true;
              guiEntry.status.Text = "";
            }

            j++;
          }
        }
      }
      // Set size
      if (OpenItemCount > 0)
      {
        button2_DoUpdate.Enabled = true;
      }
      else
      {
        button2_DoUpdate.Enabled = false;
      }

      // Each extra row adds 25 pixels; with ShowCount 3 the group box grows from 64 to 114, Panel2
      // moves from Y 149 to 199, Panel1 from 181 to 231 and the client height from 272 to 322.
      listBox.Size = new System.Drawing.Size(listBox.Size.Width, listBoxHeight + (fw.ShowCount - 1) * 25);
      Panel2.Location = new System.Drawing.Point(Panel2.Location.X, panel2Y + (fw.ShowCount - 1) * 25);
      Panel1.Location = new System.Drawing.Point(Panel1.Location.X, panel1Y + (fw.ShowCount - 1) * 25);
      ClientSize = new System.Drawing.Size(ClientSize.Width, startClientHeight + (fw.ShowCount - 1) * 25);
      
      if (ShowAllButton)
      {
        Panel2.Visible = true;
      }
      else
      {
        Panel2.Visible = false;
      }

      // Close stays disabled during a batch or in automatic mode; in automatic mode Panel2 is
      // hidden even when ShowAllButton is set.
      if (noRideFill)
      {
        buttonClose.Enabled = false;
      }
      else if (upgradeMode)
      {
        buttonClose.Enabled = false;
        // Hide update button
        Panel2.Visible = false;
      }
      else
      {
        buttonClose.Enabled = true;
      }
    }

    /// <summary>
    /// Function to add dynamic labels
    /// </summary>
    private System.Windows.Forms.Label AddLabel(System.Windows.Forms.Label label, int offset)
    {
      // Copies position (shifted 25 pixels per offset), size, AutoSize, border and alignment, but
      // not text; UpdateListBox sets the text, and adding to listBox lets it remove the clone
      // later.
      System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
      label1.Location = new System.Drawing.Point(label.Location.X, label.Location.Y + offset*25);
      label1.Size = new System.Drawing.Size(label.Size.Width, label.Size.Height);
      label1.AutoSize = label.AutoSize;
      label1.BorderStyle = label.BorderStyle;
      label1.TextAlign = label.TextAlign;

      listBox.Controls.Add(label1);

      return label1;
    }

    /// <summary>
    /// Function to add dynamic buttons
    /// </summary>
    private System.Windows.Forms.Button AddButton(System.Windows.Forms.Button label, int offset)
    {
      // Copies position, size and caption and wires the same click handler as the template button,
      // so every row starts a single flash the same way.
      System.Windows.Forms.Button button1 = new System.Windows.Forms.Button();
      button1.Location = new System.Drawing.Point(label.Location.X, label.Location.Y + offset * 25);
      button1.Size = new System.Drawing.Size(label.Size.Width, label.Size.Height);
      button1.Text = label.Text;
      button1.Click += new System.EventHandler(this.button2_OneUpdate_Click);

      listBox.Controls.Add(button1);

      return button1;
    }

    /// <summary>
    /// Order matters: disable the buttons, flash, clear the progress bar, refresh the dictionary,
    /// then redraw, which re-enables buttons from the new versions.
    /// </summary>
    void button2_OneUpdate_Click(object sender, EventArgs e)
    {
      DisableButtons();
      // Tag was set by UpdateListBox to the row's entry.
      FirmwareCodeEntry fce = (FirmwareCodeEntry)((Button)sender).Tag;

      UpdateOne(fce);

      // Make sure there are no progress values left
      progressReport.Value = 0;

      // Update version information
      updateHandler.UpdateDictionary();
      UpdateListBox();
    }

    /// <summary>
    /// Flashes one entry: notify the handler, disconnect, write the file, reconnect with retries,
    /// then notify the handler again.
    /// </summary>
    private void UpdateOne(FirmwareCodeEntry entry)
    {
      CBranelorUsbFactoryNet factory = new CBranelorUsbFactoryNet();

      CBranelorUsbNet dev = updateHandler.GetDevice();
      CBranelorUsbListEntryNet usbentry = dev.GetUsbListEntry();

      // Update the firmware
      updateHandler.PrepareForFirmwareUpdateEventHandler(true);
      upgradeInProgress = true;
      dev.Disconnect();
      // The file path is the handler's path joined with the entry's file name; the callbacks write
      // to infoLabel and progressReport and pump pending messages.
      factory.UpdateFirmware(System.IO.Path.Combine(updateHandler.GetPath(), entry.filename), usbentry, entry.destinationcode, new OnUpdateFirmwareStatusChange(UpdateFirmwareStatus), new OnUpdateFirmwareProgress(UpdateFirmwareProgress), false);
      Thread.Sleep(100);
      uint result = dev.Connect(usbentry);
      int trial = 0;

      // Connect returns 0 on success; after the first failure up to three retries follow, each
      // after a warning box, so there are at most four attempts before the critical error and
      // Application.Exit.
      while (result != 0)
      {
        if (3 == trial)
        {
          System.Windows.Forms.MessageBox.Show("There was a critical error while updating a RideRight. DO NOT UNPLUG THE DEVICE.\nTry reconnecting the device or restarting the program.", "Critical Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
          upgradeInProgress = false;
          Application.Exit();
          break;
        }

        // Device is in unusable state, retry
        System.Windows.Forms.MessageBox.Show("!!! Failed to open RideRight after firmware. Retry firmware update", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        dev.Disconnect();
        result = dev.Connect(usbentry);
        trial++;
      }

      upgradeInProgress = false;
      updateHandler.PrepareForFirmwareUpdateEventHandler(false);
    }

    void UpdateFirmwareStatus(string status)
    {
      infoLabel.Text = status;
      Application.DoEvents();
    }

    /// <summary>
    /// ProgressBar.Value throws ArgumentOutOfRangeException for values outside Minimum to Maximum,
    /// 0 to 100 by default here.
    /// </summary>
    void UpdateFirmwareProgress(int progress)
    {
      progressReport.Value = progress;
      Application.DoEvents();
    }

    /// <summary>
    /// Wired to Shown, so the rows are built and the handler is given the dialog before any
    /// automatic upgrade starts.
    /// </summary>
    void DlgLoadedEventHandler(object sender, System.EventArgs e)
    {
      // prepare for firmware and fill upgrade dictionary
      updateHandler.UpdateDictionary();

      UpdateListBox();

      updateHandler.PrepareDialogEventHandler(this);

      // force update in programmable gui?
      if (upgradeMode)
      {
        DoUpgrade();
        return;
      }
    }

    /// <summary>
    /// Check that there are devices ready for firmware update
    /// and upgrade them one by one.
    /// Use IUpdateHandler to set paths
    /// </summary>
    private void DoUpgrade()
    {
      // Starts as -1, cast unchecked, as "no previous target", so the repeat check cannot match
      // the first pass unless a destination code has that value.
      CFirmwareDestinationNet dest = unchecked((CFirmwareDestinationNet)(-1));

      // Each pass takes the first entry flagged updateneeded in enumeration order; the loop ends
      // when none is left or a check fails.
      while (true)
      {
        FirmwareCodeListDictionary list = updateHandler.GetFirmwareListDictionary();

        FirmwareCodeEntry fce = null;
        foreach (KeyValuePair<CFirmwareDestinationNet, FirmwareCodeEntry> item in list)
        {
          if (item.Value.updateneeded)
          {
            fce = item.Value;
            break;
          }
        }

        if (fce == null)
        {
          // Nothing left to update
          break;
        }

        // Make sure we're not stuck in a loop
        if (dest == fce.destinationcode)
        {
          System.Windows.Forms.MessageBox.Show("Upgrade failed, too many upgrades of the same kind \n Closing Dialog, please restart update", "Upgrade failed", MessageBoxButtons.OK, MessageBoxIcon.Error);            
          progressReport.Value = 0;
          buttonClose.Enabled = true;
          buttonClose.DialogResult = DialogResult.Cancel;

          return;
        }

        dest = fce.destinationcode;
        // The version before flashing, kept for the success check below.
        uint version = fce.version;

        // The target must be a shown row; the mapping holds only shown entries, so a hidden one
        // throws KeyNotFoundException here.
        guiEntries[destinationItemMapping[fce.destinationcode]].updatebutton.Visible = false;
        animationLabel = guiEntries[destinationItemMapping[fce.destinationcode]].status;
        animationLabel.Text = "Update in Progress";
        animationCurrentDots = 0;
        dotTimer.Enabled = true;

        UpdateOne(fce);

        dotTimer.Enabled = false;
        animationLabel.Text = "";

        // Update Version Number from device
        updateHandler.UpdateNewFirmwareFromIniFile();
        updateHandler.UpdateDictionary();
        UpdateListBox();

        // Check if it was successful:
        uint newversion = updateHandler.GetFirmwareListDictionary()[dest].version;
        // Success needs a changed version that equals the file version: from 5 with file 7, a
        // result of 7 continues; 5 or 6 aborts.
        if (version == newversion ||
            updateHandler.GetFirmwareListDictionary()[dest].fileversion != newversion)
        {
          // Update failed...
          System.Windows.Forms.MessageBox.Show("Upgrade failed, version number is equal \n Closing Dialog, please restart update", "Upgrade failed", MessageBoxButtons.OK, MessageBoxIcon.Error);            
          progressReport.Value = 0;
          buttonClose.Enabled = true;
          buttonClose.DialogResult = DialogResult.Cancel;

          return;
        }
      }

      // On normal completion Close is enabled again with its designer DialogResult OK.
      infoLabel.Text = "Wait";
      progressReport.Value = 0;
      buttonClose.Enabled = true;

      return;
    }

    /// <summary>
    /// The status label of the row being flashed; DoUpgrade sets it before starting the timer.
    /// </summary>
    private Label animationLabel = null;

    /// <summary>
    /// Tick trace: at 0 the text is set, at 1 to 3 it is kept, at 4 it is cleared, and the counter
    /// wraps from 5 back to 0.
    /// </summary>
    private void DotTimerCallBack(object sender, EventArgs e)
    {
      if (animationCurrentDots == 0)
      {
        animationLabel.Text = "Update in Progress";
      }

      if (animationCurrentDots == 4)
      {
        animationLabel.Text = "";
      }

      ++animationCurrentDots;
      if (animationCurrentDots == 5)
      {
        animationCurrentDots = 0;
      }
    }

    /// <summary>
    /// Prevents closing the dialog while an upgrade is in progress.
    /// </summary>
    void UpdateDialogFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
      // Blocks every close while the flag is set; UpdateOne clears it before calling
      // Application.Exit, so that exit is not cancelled.
      if (upgradeInProgress)
      {
        MessageBox.Show("Please close only after the upgrade was finished.");
        e.Cancel = true;
      }
    }

    private void buttonDoUpdateClicked(object sender, EventArgs e)
    {
      // .Click
      DisableButtons();
      // The flag must cover the whole DoUpgrade call, because its UpdateListBox calls would
      // otherwise re-enable buttons between targets.
      noRideFill = true;
      DoUpgrade();
      noRideFill = false;
      progressReport.Value = 0;
      // Refreshed after noRideFill is cleared so the final redraw can enable buttons again.
      updateHandler.UpdateDictionary();
      UpdateListBox();
    }

    /// <summary>
    /// Disposes the components container, then the base form, which in Windows Forms also disposes
    /// child controls, including the cloned rows under listBox.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Group box holding all row controls; the six template controls below it form row 0.
    /// </summary>
    private System.Windows.Forms.GroupBox listBox;
    private System.Windows.Forms.Button upgradeButton;
    private System.Windows.Forms.Label firmwareVersion;
    private System.Windows.Forms.Label versionStatus;
    private System.Windows.Forms.Label hardwareVersion;
    private System.Windows.Forms.Label productName;
    private System.Windows.Forms.ProgressBar progressReport;
    private System.Windows.Forms.Label infoLabel;
    private System.Windows.Forms.Label status;
    /// <summary>
    /// Panel1 holds Close, the progress bar and the info label, and Panel2 holds the update-all
    /// button; UpdateListBox moves both down as rows are added.
    /// </summary>
    private System.Windows.Forms.Panel Panel1;
    private System.Windows.Forms.Button buttonClose;
    private System.Windows.Forms.Label progressFileName;
    private System.Windows.Forms.Panel Panel2;
    private System.Windows.Forms.Button button2_DoUpdate;

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor
    /// </summary>
    private void InitializeComponent()
    {
      this.listBox = new System.Windows.Forms.GroupBox();
      this.status = new System.Windows.Forms.Label();
      this.upgradeButton = new System.Windows.Forms.Button();
      this.firmwareVersion = new System.Windows.Forms.Label();
      this.versionStatus = new System.Windows.Forms.Label();
      this.hardwareVersion = new System.Windows.Forms.Label();
      this.productName = new System.Windows.Forms.Label();
      this.progressReport = new System.Windows.Forms.ProgressBar();
      this.infoLabel = new System.Windows.Forms.Label();
      this.Panel1 = new System.Windows.Forms.Panel();
      this.buttonClose = new System.Windows.Forms.Button();
      this.progressFileName = new System.Windows.Forms.Label();
      this.Panel2 = new System.Windows.Forms.Panel();
      this.button2_DoUpdate = new System.Windows.Forms.Button();
      this.listBox.SuspendLayout();
      this.Panel1.SuspendLayout();
      this.Panel2.SuspendLayout();
      this.SuspendLayout();
      // 
      // listBox
      // 
      this.listBox.Controls.Add(this.status);
      this.listBox.Controls.Add(this.upgradeButton);
      this.listBox.Controls.Add(this.firmwareVersion);
      this.listBox.Controls.Add(this.versionStatus);
      this.listBox.Controls.Add(this.hardwareVersion);
      this.listBox.Controls.Add(this.productName);
      this.listBox.Location = new System.Drawing.Point(12, 79);
      this.listBox.Name = "listBox";
      this.listBox.Size = new System.Drawing.Size(401, 64);
      this.listBox.TabIndex = 0;
      this.listBox.TabStop = false;
      this.listBox.Text = "Available Devices";
      // 
      // status
      // 
      this.status.AutoSize = true;
      this.status.Location = new System.Drawing.Point(337, 28);
      this.status.Name = "status";
      this.status.Size = new System.Drawing.Size(35, 13);
      this.status.TabIndex = 5;
      this.status.Text = "label1";
      // 
      // upgradeButton
      // 
      this.upgradeButton.Location = new System.Drawing.Point(340, 23);
      this.upgradeButton.Name = "upgradeButton";
      this.upgradeButton.Size = new System.Drawing.Size(55, 21);
      this.upgradeButton.TabIndex = 4;
      this.upgradeButton.Text = "Update";
      this.upgradeButton.Click += new System.EventHandler(this.button2_OneUpdate_Click);
      // 
      // firmwareVersion
      // 
      this.firmwareVersion.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.firmwareVersion.Location = new System.Drawing.Point(280, 25);
      this.firmwareVersion.Name = "firmwareVersion";
      this.firmwareVersion.Size = new System.Drawing.Size(39, 19);
      this.firmwareVersion.TabIndex = 3;
      this.firmwareVersion.Text = "0";
      this.firmwareVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // versionStatus
      // 
      this.versionStatus.AutoSize = true;
      this.versionStatus.Location = new System.Drawing.Point(225, 28);
      this.versionStatus.Name = "labelFillLevel";
      this.versionStatus.Size = new System.Drawing.Size(32, 13);
      this.versionStatus.TabIndex = 2;
      this.versionStatus.Text = "Invalid";
      // 
      // hardwareVersion
      // 
      this.hardwareVersion.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.hardwareVersion.Location = new System.Drawing.Point(170, 25);
      this.hardwareVersion.Name = "hardwareVersion";
      this.hardwareVersion.Size = new System.Drawing.Size(39, 19);
      this.hardwareVersion.TabIndex = 1;
      this.hardwareVersion.Text = "0";
      this.hardwareVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // productName
      // 
      this.productName.AutoSize = true;
      this.productName.Location = new System.Drawing.Point(6, 27);
      this.productName.Name = "productName";
      this.productName.Size = new System.Drawing.Size(35, 13);
      this.productName.TabIndex = 0;
      this.productName.Text = "label1";
      // 
      // progressReport
      // 
      this.progressReport.Location = new System.Drawing.Point(12, 32);
      this.progressReport.Name = "progressReport";
      this.progressReport.Size = new System.Drawing.Size(398, 19);
      this.progressReport.TabIndex = 1;
      // 
      // infoLabel
      // 
      this.infoLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.infoLabel.Location = new System.Drawing.Point(12, 12);
      this.infoLabel.Name = "infoLabel";
      this.infoLabel.Size = new System.Drawing.Size(398, 17);
      this.infoLabel.TabIndex = 2;
      this.infoLabel.Text = "label1";
      // 
      // Panel1
      // 
      this.Panel1.Controls.Add(this.buttonClose);
      this.Panel1.Controls.Add(this.progressReport);
      this.Panel1.Controls.Add(this.infoLabel);
      this.Panel1.Location = new System.Drawing.Point(0, 181);
      this.Panel1.Name = "Panel1";
      this.Panel1.Size = new System.Drawing.Size(413, 89);
      this.Panel1.TabIndex = 3;
      // 
      // buttonClose
      // 
      this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonClose.Location = new System.Drawing.Point(335, 57);
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.Size = new System.Drawing.Size(75, 23);
      this.buttonClose.TabIndex = 3;
      this.buttonClose.Text = "Close";
      this.buttonClose.UseVisualStyleBackColor = true;
      // 
      // progressFileName
      // 
      this.progressFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.progressFileName.Location = new System.Drawing.Point(9, 9);
      this.progressFileName.Name = "progressFileName";
      this.progressFileName.Size = new System.Drawing.Size(404, 63);
      this.progressFileName.TabIndex = 4;
      this.progressFileName.Text = "label1";
      // 
      // Panel2
      // 
      this.Panel2.Controls.Add(this.button2_DoUpdate);
      this.Panel2.Location = new System.Drawing.Point(0, 149);
      this.Panel2.Name = "Panel2";
      this.Panel2.Size = new System.Drawing.Size(413, 30);
      this.Panel2.TabIndex = 5;
      // 
      // button2_DoUpdate
      // 
      this.button2_DoUpdate.Location = new System.Drawing.Point(335, 3);
      this.button2_DoUpdate.Name = "button2_DoUpdate";
      this.button2_DoUpdate.Size = new System.Drawing.Size(75, 23);
      this.button2_DoUpdate.TabIndex = 4;
      this.button2_DoUpdate.Text = "Update";
      this.button2_DoUpdate.UseVisualStyleBackColor = true;
      this.button2_DoUpdate.Click += new System.EventHandler(this.buttonDoUpdateClicked);
      // 
      // UpdateDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(425, 272);
      this.Controls.Add(this.Panel2);
      this.Controls.Add(this.progressFileName);
      this.Controls.Add(this.Panel1);
      this.Controls.Add(this.listBox);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "UpdateDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Update Dialog";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateDialogFormClosing);
      this.Shown += new System.EventHandler(this.DlgLoadedEventHandler);
      this.listBox.ResumeLayout(false);
      this.listBox.PerformLayout();
      this.Panel1.ResumeLayout(false);
      this.Panel2.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Helper structure to simplify and structure code
    /// </summary>
    internal class GuiFirmwareEntry
    {
      /// <summary>
      /// <see cref="System.Windows.Forms.Label"/> showing the product name.
      /// </summary>
      /// <seealso cref="UpdateDialog.productName"/>
      internal System.Windows.Forms.Label productLable;

      /// <summary>
      /// <see cref="System.Windows.Forms.Label"/> showing the firmware version read from the
      /// connected device.
      /// </summary>
      /// <seealso cref="UpdateDialog.hardwareVersion"/>
      internal System.Windows.Forms.Label deviceVersionLabel;

      /// <summary>
      /// <see cref="System.Windows.Forms.Label"/> showing whether the device firmware is up to date.
      /// </summary>
      /// <seealso cref="UpdateDialog.versionStatus"/>
      internal System.Windows.Forms.Label versionStatusLabel;

      /// <summary>
      /// <see cref="System.Windows.Forms.Label"/> showing the firmware version available
      /// in the firmware file.
      /// </summary>
      /// <seealso cref="UpdateDialog.firmwareVersion"/>
      internal System.Windows.Forms.Label fileVersionLabel;

      /// <summary>
      /// <see cref="System.Windows.Forms.Button"/> starting a firmware update.
      /// </summary>
      internal System.Windows.Forms.Button updatebutton;

      /// <summary>
      /// <see cref="System.Windows.Forms.Label"/> showing the update status.
      /// </summary>
      /// <seealso cref="UpdateDialog.status"/>
      internal System.Windows.Forms.Label status;

    } // internal class GuiFirmwareEntry

  } // public class UpdateDialog : System.Windows.Forms.Form

} // namespace Branelor.UsbUpdateNetDll
