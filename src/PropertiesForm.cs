/*
 * A fixed-size window that shows registered settings as tabs of Setting rows. The constructor
 * builds one tab per SettingsManager group key when called with no objects, otherwise one tab per
 * non-null object, then appends the executing assembly's version to the title. A tab with more
 * than 12 properties holds a nested TabControl with pages of 12 rows each. Rows re-read their
 * values from the targets when Refresh is clicked or when any tab, outer or nested, is selected.
 * That refresh recurses through pages and nested tab controls.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using Torrimex.Toolkit.SettingsPanel;

namespace Torrimex.Toolkit.SettingsPanel
{
	public class PropertiesForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Gives each top-level tab a distinct Name, "Tab0", "Tab1" and so on, across all calls to
		/// CreateTab.
		/// </summary>
		int _TabNumber;

		private System.Windows.Forms.TabControl tabPanel;
		private System.Windows.Forms.Button btnRefresh;
		private System.Windows.Forms.CheckBox chkTransparent;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PropertiesForm(params object[] selection) 
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            this.InitializeSettings(selection);

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            this.Text += " " + version;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
				
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabPanel = new System.Windows.Forms.TabControl();
			this.btnRefresh = new System.Windows.Forms.Button();
			this.chkTransparent = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// tabPanel
			// 
			this.tabPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabPanel.Location = new System.Drawing.Point(0, 32);
			this.tabPanel.Name = "tabPanel";
			this.tabPanel.SelectedIndex = 0;
			this.tabPanel.Size = new System.Drawing.Size(550, 360);
			this.tabPanel.TabIndex = 0;
			// 
			// btnRefresh
			// 
			this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.btnRefresh.Location = new System.Drawing.Point(398, 0);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.TabIndex = 1;
			this.btnRefresh.Text = "Refresh";
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// chkTransparent
			// 
			this.chkTransparent.Location = new System.Drawing.Point(136, 0);
			this.chkTransparent.Name = "chkTransparent";
			this.chkTransparent.TabIndex = 2;
			this.chkTransparent.Text = "Transparent";
			this.chkTransparent.CheckedChanged += new System.EventHandler(this.chkTransparent_CheckedChanged);
			// 
			// PropertiesForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(546, 386);
			this.Controls.Add(this.chkTransparent);
			this.Controls.Add(this.btnRefresh);
			this.Controls.Add(this.tabPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "PropertiesForm";
			this.Text = "Settings";
			this.ResumeLayout(false);
		}
		#endregion

        public void InitializeSettings(object[] selection)
        {
            // With no objects every group key is shown, including objects registered under the
            // instance group.
            if(selection.Length == 0)
            {
                foreach(object group in SettingsManager.Instance.GroupKeys)
                {
                    InstanceProperty[] arr = SettingsManager.Instance.PropertyList(group);
                    // PropertyList returns null only for a key with no list, so such keys get no
                    // tab; a list emptied by Unregister still yields an empty tab.
                    if(arr != null)
                        tabPanel.Controls.Add(CreateTab(group.ToString(), arr));
                }
            }
            else
            {
                foreach(object obj in selection)
                {
                    if (obj == null) continue;
                    // An object is itself a key only when some of its properties were registered
                    // with the GroupIsInstance group.
                    InstanceProperty[] arr = SettingsManager.Instance.PropertyList(obj);
                    if(arr != null)
                        tabPanel.Controls.Add(CreateTab(obj.ToString(), arr));
                }
            }

            // Hooked after the tabs are added, so building the tabs does not trigger a refresh
            // through this handler.
            tabPanel.SelectedIndexChanged += new EventHandler(TabPageSelected);
        }

        private TabPage CreateTab(string name, InstanceProperty[] arr)
        {
            TabPage result = new TabPage(name);
            if(arr.Length > 12)
            {

                TabControl tab = new TabControl();
                tab.SelectedIndexChanged += new EventHandler(TabPageSelected);

                tab.Dock = DockStyle.Fill;
                result.Controls.Add(tab);

                // Ceiling division: 25 properties give (24 / 12) + 1 = 3 subtabs holding 12, 12
                // and 1 rows.
                int count = ((arr.Length - 1) / 12) + 1;
                for(int i = 0; i < count; i++)
                {
                    TabPage page = new TabPage(i.ToString());
                    page.Name = "Subtab" + i.ToString();
                    tab.Controls.Add(page);
                    // Each subtab stacks its rows from the top again.
                    int y = 0;
                    for(int j = 0; j < 12; j++)
                    {
                        int index = (i * 12) + j;
                        // Stops the last, partly filled subtab at the end of the array.
                        if(index == arr.Length) break;
                        InstanceProperty p = arr[index];
                        Setting setting = CreateSetting(p, ref y);
                        page.Controls.Add(setting);
                    }
                }
            }
            else
            {
                int y = 0;
                foreach(InstanceProperty p in arr)
                {
                    Setting setting = CreateSetting(p, ref y);
                    result.Controls.Add(setting);
                }
            }
            result.Name = "Tab" + _TabNumber++;
            return result;
        }

        private Setting CreateSetting(InstanceProperty p, ref int y)
        {
            Setting setting = new Setting(p);
            setting.Value = p.GetValue();
            setting.Location = new Point(0, y);
            // Stacks rows by their height, 26 pixels from the Setting designer size, so they do
            // not overlap.
            y += setting.Height;
            setting.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            return setting;
        }

		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			this.SuspendLayout();
			try
			{
				// Calls the TabControl overload below, not Control.Refresh, so every Setting in
				// every tab is re-read.
				this.Refresh(this.tabPanel);
			} 
			finally 
			{
				this.ResumeLayout();
			}
		}

		internal void Refresh(TabPage page)
		{
			foreach(Control c in page.Controls)
			{
				// Nested TabControls appear only on tabs built with subtabs.
				if(c is Setting)
					((Setting)c).RefreshValue();
				else if (c is TabControl)
					Refresh((TabControl)c);

			}
		}
		internal void Refresh(TabControl ctl)
		{
			foreach(TabPage page in ctl.Controls)
			{
				Refresh(page);
			}
		}

		private void TabPageSelected(object sender, System.EventArgs e)
		{
			this.SuspendLayout();
			try
			{
				// Both the outer tab control and every nested one use this handler, so the sender
				// may be either.
				TabControl tab = (TabControl)sender;
				this.Refresh(tab.SelectedTab);
			}
			finally
			{
				this.ResumeLayout();
			}
		}

        private void chkTransparent_CheckedChanged(object sender, System.EventArgs e)
        {
            // Makes the window partly see-through at 85% opacity while checked.
            Opacity = chkTransparent.Checked ? 0.85 : 1.0;
        }
    }
}
