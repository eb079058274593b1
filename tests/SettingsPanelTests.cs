/*
 * Drives PropertiesForm through real Windows Forms controls. Each test registers a sample object
 * with SettingsManager.Instance, opens a form with Open and finds editors by property name. It
 * then changes an editor or the object and checks that values pass between them. Registrations and
 * conversions outlive each test because the manager is shared, so tests rely on unique class and
 * group names and on running one at a time.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Torrimex.Toolkit.SettingsPanel;
using Xunit;

// Windows Forms under Mono wants one thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrimex.Toolkit.SettingsPanel.Tests
{
	// Each test has its own classes and group names: the manager is process-wide.
	[Setting("RegDefault")]
	public class RegisterSample
	{
		[Setting("RegA")] public int A { get; set; }
		[Setting] public int B { get; set; }
		[Setting("RegA"), Setting("RegC")] public int Both { get; set; }
		public int Plain { get; set; }
	}

	public class DialogSample
	{
		[Setting("DlgG")] public int Zeta { get; set; }
		[Setting("DlgG")] public int Alpha { get; set; }
		[Setting("DlgG")] public int Mid { get; set; }
	}

	[Setting("ManyG")]
	public class ManySample
	{
		public int P00 { get; set; } public int P01 { get; set; } public int P02 { get; set; } public int P03 { get; set; }
		public int P04 { get; set; } public int P05 { get; set; } public int P06 { get; set; } public int P07 { get; set; }
		public int P08 { get; set; } public int P09 { get; set; } public int P10 { get; set; } public int P11 { get; set; }
		public int P12 { get; set; } public int P13 { get; set; } public int P14 { get; set; } public int P15 { get; set; }
		public int P16 { get; set; } public int P17 { get; set; } public int P18 { get; set; } public int P19 { get; set; }
		public int P20 { get; set; } public int P21 { get; set; } public int P22 { get; set; } public int P23 { get; set; }
		public int P24 { get; set; }
	}

	[Setting("RefreshG")]
	public class RefreshSample
	{
		public int P00 { get; set; } public int P01 { get; set; } public int P02 { get; set; } public int P03 { get; set; }
		public int P04 { get; set; } public int P05 { get; set; } public int P06 { get; set; } public int P07 { get; set; }
		public int P08 { get; set; } public int P09 { get; set; } public int P10 { get; set; } public int P11 { get; set; }
		public int P12 { get; set; }
		[Setting("RefreshOther")] public int Other { get; set; }
		[Setting("RefreshOther")] public int Faulty { get { if (Fail) throw new InvalidOperationException("broken getter"); return 0; } set { } }
		public bool Fail;
	}

	public class TextSample
	{
		[Setting] public int Count { get; set; }
		[Setting] public double Ratio { get; set; } = 1.23456;
		[Setting] public string Label { get; set; } = "old";
		[Setting] public string Fixed { get { return "fixed"; } }
	}

	public enum Shade { Red, Green, Blue }

	public class ChoiceSample
	{
		[Setting] public bool Flag { get; set; }
		[Setting] public bool Locked { get { return true; } }
		[Setting] public Shade Color { get; set; } = Shade.Green;
		[Setting] public Shade FixedColor { get { return Shade.Red; } }
		[Setting] public ArrayList Items { get; set; } = new ArrayList { "one", "two" };
		[Setting] public object Pick { get { return new ArrayList { "a", "b" }; } set { Picked = value; } }
		public object Picked;
	}

	public class Spot
	{
		public int X, Y;
	}

	public class SpotSample
	{
		[Setting] public Spot Where { get; set; } = new Spot { X = 1, Y = 2 };
	}

	public class Box
	{
		public override string ToString() { return "new box"; }
	}

	public class NullSample
	{
		[Setting] public Box Writable { get; set; }
		[Setting] public Box ReadOnly { get { return null; } }
		[Setting] public string Name { get; set; }
	}

	public class UnregisterSample
	{
		[Setting] public int Own { get; set; }
		[Setting("UnregNamed")] public int Shared { get; set; }
	}

	public class MiscSample
	{
		[Setting] public string Text { get; set; } = "copied text";
		[Setting] public string Empty { get; set; } = "";
	}

	public class SettingsPanelTests
	{
		/// <summary>
		/// Keys may be objects, group names or null. DoEvents pumps pending messages so the form
		/// finishes showing before the test reads its controls.
		/// </summary>
		static PropertiesForm Open(params object[] keys)
		{
			PropertiesForm form = new PropertiesForm(keys);
			form.Show();
			Application.DoEvents();
			return form;
		}

		static TabControl Tabs(Form form)
		{
			return (TabControl)form.Controls["tabPanel"];
		}

		static TabPage Tab(Form form, string text)
		{
			return Tabs(form).TabPages.Cast<TabPage>().Single(p => p.Text == text);
		}

		/// <summary>
		/// Gives the row names in on-screen order by sorting Setting controls by Top and reading
		/// each one's lblPropertyName label.
		/// </summary>
		static string[] Rows(Control page)
		{
			return page.Controls.OfType<Setting>().OrderBy(s => s.Top)
				.Select(s => s.Controls["lblPropertyName"].Text).ToArray();
		}

		/// <summary>
		/// Find searches recursively, and Single throws if the name is missing or appears twice, so
		/// property names must be unique within one form.
		/// </summary>
		static T Editor<T>(Control root, string name) where T : Control
		{
			return (T)root.Controls.Find(name, true).Single();
		}

		/// <summary>
		/// Expects the editor two levels below the row control that holds btnSet.
		/// </summary>
		static Button SetButton(Control editor)
		{
			return (Button)editor.Parent.Parent.Controls["btnSet"];
		}

		/// <summary>
		/// OnKeyPress is protected, so reflection calls it to feed in a typed character: '\r' acts
		/// as Enter and (char)3 as Ctrl+C.
		/// </summary>
		static void Press(Control control, char key)
		{
			typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(control, new object[] { new KeyPressEventArgs(key) });
		}

		/// <summary>
		/// Reset by each ModalCloser and read by the test that started it; this only works because
		/// tests run one at a time.
		/// </summary>
		static int modalsClosed;

		// Closes and counts the modal boxes, such as the error box, that open while it runs.
		static Timer ModalCloser()
		{
			modalsClosed = 0;
			// A Forms timer ticks on the UI thread whenever messages are pumped, including inside
			// a modal box's own loop, so it can close a box that would otherwise block. Disposing
			// the returned timer stops it.
			Timer closer = new Timer { Interval = 200 };
			closer.Tick += delegate
			{
				// ToArray takes a snapshot first, because closing a form changes OpenForms during
				// enumeration.
				foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
				{
					open.Close();
					modalsClosed++;
				}
			};
			closer.Start();
			return closer;
		}

		[Fact]
		public void Register_PutsPropertiesIntoTheirGroups()
		{
			RegisterSample obj = new RegisterSample();
			SettingsManager.Instance.Register(obj);
			// Registering the same object twice must not duplicate rows, since each expected list
			// below has no repeats.
			SettingsManager.Instance.Register(obj);
			// The bare attribute on B puts it on the instance's own tab, titled by ToString. Plain
			// has no attribute and falls under the class-level group. Both appears in each of its
			// two groups.
			using (PropertiesForm form = Open(obj, "RegA", "RegC", "RegDefault"))
			{
				Assert.Equal(new[] { "B" }, Rows(Tab(form, obj.ToString())));
				Assert.Equal(new[] { "A", "Both" }, Rows(Tab(form, "RegA")));
				Assert.Equal(new[] { "Both" }, Rows(Tab(form, "RegC")));
				Assert.Equal(new[] { "Plain" }, Rows(Tab(form, "RegDefault")));
			}
		}

		[Fact]
		public void Dialog_ShowsTabsForGroupsAndSortedRows()
		{
			SettingsManager.Instance.Register(new DialogSample());
			// With no keys, every registered group gets a tab.
			using (PropertiesForm all = Open())
				Assert.Contains(Tabs(all).TabPages.Cast<TabPage>(), p => p.Text == "DlgG");
			// Null and unknown keys produce no tab, and rows are sorted by name rather than by
			// declaration order.
			using (PropertiesForm form = Open(null, "DlgUnknown", "DlgG"))
			{
				Assert.Equal(new[] { "DlgG" }, Tabs(form).TabPages.Cast<TabPage>().Select(p => p.Text));
				Assert.Equal(new[] { "Alpha", "Mid", "Zeta" }, Rows(Tab(form, "DlgG")));
				Assert.Equal("Settings " + typeof(PropertiesForm).Assembly.GetName().Version, form.Text);
			}
		}

		[Fact]
		public void Dialog_SplitsLongGroupsIntoSubtabsOfTwelve()
		{
			SettingsManager.Instance.Register(new ManySample());
			using (PropertiesForm form = Open("ManyG"))
			{
				TabControl sub = Tab(form, "ManyG").Controls.OfType<TabControl>().Single();
				Assert.Equal(new[] { "0", "1", "2" }, sub.TabPages.Cast<TabPage>().Select(p => p.Text));
				// There are 25 properties: pages of 12, 12 and 1, with P24 last in name order.
				Assert.Equal(new[] { 12, 12, 1 }, sub.TabPages.Cast<TabPage>().Select(p => Rows(p).Length));
				Assert.Equal("P24", Rows(sub.TabPages[2]).Single());
			}
		}

		[Fact]
		public void TextRows_SetConvertedValuesByButtonAndEnter()
		{
			TextSample obj = new TextSample();
			SettingsManager.Instance.Register(obj);
			using (PropertiesForm form = Open(obj))
			{
				TextBox count = Editor<TextBox>(form, "Count");
				count.Text = "42";
				SetButton(count).PerformClick();
				Assert.Equal(42, obj.Count);

				TextBox ratio = Editor<TextBox>(form, "Ratio");
				// 1.23456 is shown rounded to three decimals.
				Assert.Equal("1.235", ratio.Text);
				ratio.Text = "2.5";
				Press(ratio, '\r');
				Assert.Equal(2.5, obj.Ratio);

				TextBox label = Editor<TextBox>(form, "Label");
				label.Text = "new";
				Press(label, '\r');
				Assert.Equal("new", obj.Label);

				TextBox fixedText = Editor<TextBox>(form, "Fixed");
				// A getter-only property gets a read-only box and no visible set button.
				Assert.True(fixedText.ReadOnly);
				Assert.True(SetButton(count).Visible);
				Assert.False(SetButton(fixedText).Visible);
			}
		}

		[Fact]
		public void TextRows_BadValueShowsMessageAndKeepsProperty()
		{
			TextSample obj = new TextSample { Count = 5 };
			SettingsManager.Instance.Register(obj);
			using (PropertiesForm form = Open(obj))
			using (ModalCloser())
			{
				TextBox count = Editor<TextBox>(form, "Count");
				count.Text = "not a number";
				// The parse failure opens a modal box, which ModalCloser dismisses. Count keeps
				// its earlier 5.
				SetButton(count).PerformClick();
				Assert.True(modalsClosed > 0);
				Assert.Equal(5, obj.Count);
			}
		}

		[Fact]
		public void BoolRows_CommitEachToggle()
		{
			ChoiceSample obj = new ChoiceSample();
			SettingsManager.Instance.Register(obj);
			using (PropertiesForm form = Open(obj))
			{
				CheckBox flag = Editor<CheckBox>(form, "Flag");
				// Each toggle commits at once with no set button, and a getter-only bool is shown
				// disabled.
				flag.Checked = true;
				Assert.True(obj.Flag);
				flag.Checked = false;
				Assert.False(obj.Flag);
				Assert.False(Editor<CheckBox>(form, "Locked").Enabled);
			}
		}

		[Fact]
		public void EnumRows_OfferAllNamesAndCommitTheChoice()
		{
			ChoiceSample obj = new ChoiceSample();
			SettingsManager.Instance.Register(obj);
			using (PropertiesForm form = Open(obj))
			{
				ComboBox color = Editor<ComboBox>(form, "Color");
				// Enum names appear in declaration order, so index 2 is Blue. A getter-only enum
				// is shown as read-only text instead.
				Assert.Equal(new[] { "Red", "Green", "Blue" }, color.Items.Cast<string>());
				Assert.Equal("Green", color.SelectedItem);
				color.SelectedIndex = 2;
				Assert.Equal(Shade.Blue, obj.Color);

				TextBox fixedColor = Editor<TextBox>(form, "FixedColor");
				Assert.Equal("Red", fixedColor.Text);
				Assert.True(fixedColor.ReadOnly);
			}
		}

		[Fact]
		public void ArrayListRows_ShowADropDownOfItems()
		{
			ChoiceSample obj = new ChoiceSample();
			SettingsManager.Instance.Register(obj);
			using (PropertiesForm form = Open(obj))
			using (ModalCloser())
			{
				Assert.Equal(new[] { "one", "two" }, Editor<ComboBox>(form, "Items").Items.Cast<string>());
				// Pick's getter returns a new list on every read, and choosing index 1 writes the
				// item "b", not the list, back through the setter.
				Editor<ComboBox>(form, "Pick").SelectedIndex = 1;
				Assert.Equal("b", obj.Picked);
			}
		}

		[Fact]
		public void Conversions_ShowAndSetATypeAndCanBeReplaced()
		{
			SettingsManager manager = SettingsManager.Instance;
			manager.AddConversion(typeof(Spot), typeof(string), o => ((Spot)o).X + ";" + ((Spot)o).Y);
			manager.AddConversion(typeof(string), typeof(Spot), o =>
			{
				string[] xy = ((string)o).Split(';');
				return new Spot { X = int.Parse(xy[0]), Y = int.Parse(xy[1]) };
			});
			// A pair with no registered conversion returns the ConversionNotFound sentinel,
			// compared by reference.
			Assert.Same(SettingsManager.ConversionNotFound, manager.Convert(typeof(Spot), typeof(int), new Spot()));

			SpotSample obj = new SpotSample();
			manager.Register(obj);
			using (PropertiesForm form = Open(obj))
			{
				TextBox where = Editor<TextBox>(form, "Where");
				Assert.Equal("1;2", where.Text);
				where.Text = "3;4";
				Press(where, '\r');
				Assert.Equal(3, obj.Where.X);
				Assert.Equal(4, obj.Where.Y);

				// Adding the same pair again replaces the earlier conversion, which a refresh
				// picks up.
				manager.AddConversion(typeof(Spot), typeof(string), o => "at " + ((Spot)o).X);
				((Button)form.Controls["btnRefresh"]).PerformClick();
				Assert.Equal("at 3", Editor<TextBox>(form, "Where").Text);
			}
		}

		[Fact]
		public void Conversions_NullTypeIsPublishedNotThrown()
		{
			// Standard error is redirected to capture the published exception and is restored in
			// finally, even if AddConversion throws.
			TextWriter error = Console.Error;
			StringWriter published = new StringWriter();
			Console.SetError(published);
			try
			{
				SettingsManager.Instance.AddConversion(null, typeof(string), o => o);
			}
			finally
			{
				Console.SetError(error);
			}
			Assert.Contains("NullReferenceException", published.ToString());
		}

		[Fact]
		public void Refresh_RereadsEveryTabSubtabAndSelectedPage()
		{
			RefreshSample obj = new RefreshSample();
			SettingsManager.Instance.Register(obj);
			// The 13 RefreshG properties split into pages of 12 and 1, so P12 sits alone on the
			// second subtab.
			using (PropertiesForm form = Open("RefreshG", "RefreshOther"))
			{
				obj.P12 = 12;
				obj.Other = 1;
				((Button)form.Controls["btnRefresh"]).PerformClick();
				Assert.Equal("12", Editor<TextBox>(form, "P12").Text);
				Assert.Equal("1", Editor<TextBox>(form, "Other").Text);

				obj.Other = 2;
				// Selecting a main tab rereads that page without Refresh.
				Tabs(form).SelectedIndex = 1;
				Assert.Equal("2", Editor<TextBox>(form, "Other").Text);

				obj.P12 = 13;
				obj.P00 = 99;
				Tab(form, "RefreshG").Controls.OfType<TabControl>().Single().SelectedIndex = 1;
				Assert.Equal("13", Editor<TextBox>(form, "P12").Text);
				// Selecting a subtab rereads only that page: P00 on page 0 still shows the 0 read
				// earlier, not 99.
				Assert.Equal("0", Editor<TextBox>(form, "P00").Text);

				// The throwing getter must not stop the refresh: the row shows the exception
				// message. The finally resets Fail so later reads succeed.
				obj.Fail = true;
				try
				{
					((Button)form.Controls["btnRefresh"]).PerformClick();
				}
				finally
				{
					obj.Fail = false;
				}
				// Mono's reflection may pass the getter's exception on unwrapped.
				Assert.Contains(Editor<TextBox>(form, "Faulty").Text,
					new[] { "broken getter", new TargetInvocationException(null).Message });
			}
		}

		[Fact]
		public void Unregister_EmptiesRowsOfAnInstanceAndRemovesANamedGroup()
		{
			UnregisterSample obj = new UnregisterSample();
			SettingsManager.Instance.Register(obj);
			using (PropertiesForm form = Open(obj, "UnregNamed"))
			{
				SettingsManager.Instance.Unregister(obj);
				((Button)form.Controls["btnRefresh"]).PerformClick();
				// After Unregister and a refresh, rows of the removed instance become empty
				// labels, including its row in the named group.
				Assert.Equal("", Editor<Label>(form, "Own").Text);
				Assert.Equal("", Editor<Label>(form, "Shared").Text);
			}
			// The instance's own tab is gone, but the named group stays until it is unregistered
			// by name.
			using (PropertiesForm form = Open(obj, "UnregNamed"))
				Assert.Equal(new[] { "UnregNamed" }, Tabs(form).TabPages.Cast<TabPage>().Select(p => p.Text));

			SettingsManager.Instance.Unregister("UnregNamed");
			using (PropertiesForm form = Open("UnregNamed"))
				Assert.Equal(0, Tabs(form).TabCount);
		}

		[Fact]
		public void TransparentCheckbox_SetsOpacity()
		{
			// An unknown group gives an empty form that still has the transparency checkbox.
			using (PropertiesForm form = Open("NoSuchGroup"))
			{
				CheckBox transparent = (CheckBox)form.Controls["chkTransparent"];
				transparent.Checked = true;
				Assert.Equal(0.85, form.Opacity);
				transparent.Checked = false;
				Assert.Equal(1.0, form.Opacity);
			}
		}

		[Fact]
		public void CtrlC_CopiesTheRowText()
		{
			MiscSample obj = new MiscSample();
			SettingsManager.Instance.Register(obj);
			using (PropertiesForm form = Open(obj))
			{
				Press(Editor<TextBox>(form, "Text"), (char)3);
				Assert.Equal("copied text", Clipboard.GetText());
				// Copying an empty value is only expected not to throw.
				Press(Editor<TextBox>(form, "Empty"), (char)3);
			}
		}

		[Fact]
		public void NullRows_ShowANewInstanceOrAnEmptyLabel()
		{
			NullSample obj = new NullSample();
			SettingsManager.Instance.Register(obj);
			using (PropertiesForm form = Open(obj))
			{
				// A null writable object is shown by a fresh instance's ToString while the
				// property stays null. A null read-only one becomes an empty label.
				Assert.Equal("new box", Editor<TextBox>(form, "Writable").Text);
				Assert.Null(obj.Writable);
				Assert.Equal("", Editor<Label>(form, "ReadOnly").Text);
				TextBox name = Editor<TextBox>(form, "Name");
				Assert.Equal("", name.Text);
				name.Text = "named";
				Press(name, '\r');
				Assert.Equal("named", obj.Name);
			}
		}
	}
}
