/*
 * One row of the settings panel: a label with the property name, an editor built from the current
 * value, and a "set" button. The Value setter chooses the editor from the value's runtime type: a
 * checkbox for bool and a drop-down for ArrayList and writable enums. Read-only enums, doubles and
 * other non-null values get a text box, and null gets a label. Edits are written back through Set,
 * started by the button, by Enter in a text box, or by a checkbox or selection change.
 * RefreshValue disposes the old editor and rebuilds it from a fresh read of the property.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
namespace Torrimex.Toolkit.SettingsPanel
{
    public class Setting : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// The editor currently in pnlContent; Set reads the new value from it by its control type.
        /// </summary>
        private System.Windows.Forms.Control _Control = null;
        private SettingsPanel.InstanceProperty _Property = null;
        private System.Windows.Forms.Label lblPropertyName;
        private System.Windows.Forms.Button btnSet;
        private System.Windows.Forms.Panel pnlContent;
        private System.ComponentModel.Container components = null;

        public Setting(SettingsPanel.InstanceProperty property)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            
            _Property = property;
            this.lblPropertyName.Text = property.Name;
        }
        
        /// <summary>
        /// Write-only; each assignment adds another editor to pnlContent, so RefreshValue clears
        /// the panel before assigning.
        /// </summary>
        internal object Value 
        {
            set
            {
                Control ctl = null;
                if(value is bool)
                {
                    // A checkbox writes on every change, so it needs no set button; a read-only
                    // one is shown disabled.
                    CheckBox cb = new CheckBox();
                    cb.Checked = (bool)value;
                    if(_Property.CanWrite)
                        cb.CheckedChanged += new EventHandler(chk_CheckedChanged);
                    else
                        cb.Enabled = false;
                    ctl = cb;
                    btnSet.Visible = false;
                }
                else if(value is ArrayList)
                {	
                    if (value != null)
                    {
                        // The list's items become the choices as text, with none selected at
                        // first; choosing one writes that item's text to the property.
                        ComboBox cb = new ComboBox();
                        cb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                        // Fill with list choices
                        ArrayList al = value as ArrayList;
                        foreach(object obj in al)
                            cb.Items.Add(obj.ToString());
                        // Without this handler, a read-only list can still be browsed but nothing
                        // is written.
                        if(_Property.CanWrite)
                            cb.SelectedIndexChanged += new EventHandler(cb_SelectedIndexChanged);
                        ctl = cb;
                        btnSet.Visible = false;
                    }
                }
                else if(value is Enum)
                {	
                    // A writable enum gets a drop-down of all its names with the current one
                    // selected; a value whose text matches no name, such as a combined flags
                    // value, leaves nothing selected.
                    if (_Property.CanWrite)
                    {
                        ComboBox cb = new ComboBox();
                        // Fill with all possible enum values ...
                        string[] names = Enum.GetNames(value.GetType());
                        // ... but select the current value.

                        int i = -1;
                        foreach(string name in names)
                        {
                            i++;
                            cb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                            cb.Items.Add(name);
                            if(name == value.ToString())
                                cb.SelectedIndex = i;
                        }

                        cb.SelectedIndexChanged += new EventHandler(cb_SelectedIndexChanged);
                        ctl = cb;
                    }
                    else
                    {	// Can't edit these - just show them
                        // In this branch CanWrite is false, so the text box always ends up
                        // read-only.
                        TextBox tb = new TextBox();
                        tb.Text = value.ToString();
                        tb.ReadOnly = !_Property.CanWrite;
                        ctl = tb;
                    }
                    btnSet.Visible = false;
                }
                else if(value is double)
                {
                    TextBox tb = new TextBox();
                    // Formats with one to three decimals: 3.14159 shows "3.142" and 2 shows "2.0".
                    tb.Text = ((double)value).ToString("0.0##");
                    tb.ReadOnly = !_Property.CanWrite;
                    ctl = tb;
                }
                else if(value != null)
                {
                    TextBox tb = new TextBox();
                    // A registered conversion from the declared property type to String takes
                    // precedence; the ConversionNotFound sentinel means none, so ToString is used.
                    object val = SettingsPanel.SettingsManager.Instance.Convert(
                                    _Property.PropertyType, typeof(String), value);
                    tb.Text = val == SettingsPanel.SettingsManager.ConversionNotFound ? 
                                value.ToString() : val as String;
                    ctl = tb;
                    if (!_Property.CanWrite)
                    {
                        btnSet.Visible = false;
                        tb.ReadOnly = true;
                    }
                }
                else // null value : browsable can invoke no-arg constructor for creation
                {
                    // Only a string or a type with a public parameterless constructor gets an
                    // editable placeholder.
                    if (_Property.CanWrite && (_Property.PropertyType == typeof(String)
                        || _Property.PropertyType.GetConstructor(Type.EmptyTypes) != null))
                    {
                        // A string shows empty. The created instance is only displayed; the
                        // property stays null until set is pressed.
                        Value = _Property.PropertyType == typeof(String) ? String.Empty
                            : Activator.CreateInstance(_Property.PropertyType);
                        // The recursive call has already added the editor, so returning here keeps
                        // a second control out of the panel.
                        return;
                    }
                    // Anything else null shows as an empty label with no way to set it.
                    Label lbl = new Label();
                    ctl = lbl;
                    btnSet.Visible = false;
                }
                
                // The editor takes the property's name as its control name.
                ctl.Name = this.lblPropertyName.Text;
                // A checkbox docks left and keeps its own width; every other editor fills the
                // panel.
                ctl.Dock = (ctl is CheckBox) ? DockStyle.Left : DockStyle.Fill;

                this.pnlContent.Controls.Add(ctl);
                _Control = ctl;

                // Text boxes get Enter-to-set and Ctrl+C handling.
                if(ctl is TextBox)
                    ((TextBox)ctl).KeyPress += new KeyPressEventHandler(Setting_KeyPress);
            }
        }
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing && components != null )
            {
                _Control = null;
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblPropertyName = new System.Windows.Forms.Label();
            this.btnSet = new System.Windows.Forms.Button();
            this.pnlContent = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // lblPropertyName
            // 
            this.lblPropertyName.Location = new System.Drawing.Point(0, 0);
            this.lblPropertyName.Name = "lblPropertyName";
            this.lblPropertyName.Size = new System.Drawing.Size(128, 24);
            this.lblPropertyName.TabIndex = 0;
            this.lblPropertyName.Text = "label";
            this.lblPropertyName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnSet
            // 
            this.btnSet.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.btnSet.Location = new System.Drawing.Point(352, 6);
            this.btnSet.Name = "btnSet";
            this.btnSet.Size = new System.Drawing.Size(40, 16);
            this.btnSet.TabIndex = 1;
            this.btnSet.Text = "set";
            this.btnSet.Click += new System.EventHandler(this.btnSet_Click);
            // 
            // pnlContent
            // 
            this.pnlContent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlContent.Location = new System.Drawing.Point(136, 0);
            this.pnlContent.Name = "pnlContent";
            this.pnlContent.Size = new System.Drawing.Size(208, 24);
            this.pnlContent.TabIndex = 2;
            // 
            // Setting
            // 
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
            this.Controls.Add(this.pnlContent);
            this.Controls.Add(this.btnSet);
            this.Controls.Add(this.lblPropertyName);
            this.Name = "Setting";
            this.Size = new System.Drawing.Size(400, 26);
            this.ResumeLayout(false);
        }
		#endregion

        /// <summary>
        /// Builds the value from the editor, writes it through the InstanceProperty, and reports
        /// any failure in a message box rather than throwing.
        /// </summary>
        private void Set()
        {
            try
            {
                object val = null;
                if(_Control is TextBox)
                {
                    val = ((TextBox)_Control).Text;
                    object convert = SettingsPanel.SettingsManager.Instance.Convert(typeof(String), _Property.PropertyType, val);
                    // Without a registered String conversion, Convert.ChangeType parses the text
                    // with the current culture, e.g. "3.5" to a double property.
                    val = convert == SettingsPanel.SettingsManager.ConversionNotFound ? 
                        System.Convert.ChangeType(val, _Property.PropertyType) : convert;
                }
                else if(_Control is CheckBox)
                {
                    val = ((CheckBox)_Control).Checked;
                }
                else if(_Control is ComboBox)
                {
                    ComboBox cb = ((ComboBox)_Control);
                    // With nothing chosen, the property is left unchanged.
                    if (cb.SelectedIndex == -1) return;
                    val = cb.Items[cb.SelectedIndex];
                    // An enum property parses the item text as one of its names; a list
                    // choice is written as the item text.
                    if(_Property.PropertyType.IsEnum)
                        val = Enum.Parse(_Property.PropertyType, (System.String)val);
                }

                _Property.SetValue(val);
            }
            catch(Exception ex)
            {
                MessageBox.Show(this.ParentForm, ex.Message, "Error (set value)");
            }
        }

        /// <summary>
        /// After Unregister has invalidated the property, Target is null, so the row falls into the
        /// null branch, where CanWrite is false, and shows an empty label.
        /// </summary>
        internal void RefreshValue()
        {
            try
            {
                // Clear does not dispose the old editor, so it is disposed here.
                if(_Control != null)
                    _Control.Dispose();
                this.pnlContent.Controls.Clear();
                this.Value = (_Property.Target != null) ? _Property.GetValue() : null;
            }
            catch(Exception ex)
            {
                // A failed read shows the exception message as the value, through the text-box
                // branch.
                Value = ex.Message;
            }
        }

        private void btnSet_Click(object sender, System.EventArgs e)
        {	Set();  }
        
        private void cb_SelectedIndexChanged(object sender, System.EventArgs e)
        {	Set();	}

        private void chk_CheckedChanged(object sender, System.EventArgs e)
        {	Set();	}

        private void Setting_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter writes the text box's value, just as the set button does.
            if(e.KeyChar == '\r')
                Set();
            
            // Ctrl+C arrives as character 3 and copies the whole text regardless of the selection.
            if(e.KeyChar == 3) // CTRL-C
            {
                TextBox tb = sender as TextBox;
                if(tb != null)
                {
                    Clipboard.Clear();
                    // The clipboard takes no empty text; an empty row only clears it.
                    if(tb.Text.Length > 0)
                        Clipboard.SetText(tb.Text);
                }
            }
        }
    }
}
