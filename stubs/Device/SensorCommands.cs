// Stand-in for the phone (not an Android API): the device commands of the sensors, the battery, NFC
// and location, and the commands of the GUI front end that chat with a connection and try out its
// test form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Hardware;
using Android.Nfc;
using Android.OS;
using Ozeki;

namespace Device
{
    public static class SensorCommands
    {
        static OzGPC _form;
        static readonly List<OzGPC> _controls = new List<OzGPC>();

        /// <summary>
        /// The number of values a reading of each sensor type has, by type number (Accelerometer = 1
        /// to GeomagneticRotationVector = 20), as Android's SensorEvent gives them.
        /// </summary>
        static readonly int[] _valueCounts = { 0, 3, 3, 3, 3, 1, 1, 1, 1, 3, 3, 5, 1, 1, 6, 4, 6, 1, 1, 1, 5 };

        /// <summary>
        /// Runs sensor, battery, nfc, location, chat, form, click and set; false for any other
        /// command. The words may start with the command itself.
        /// </summary>
        public static bool Handle(string command, string[] words)
        {
            var args = words.Length > 0 && words[0] == command ? words.Skip(1).ToArray() : words;
            switch (command)
            {
                case "sensor":
                    sensor(args);
                    return true;
                case "battery":
                    battery(args);
                    return true;
                case "nfc":
                    nfc(args);
                    return true;
                case "location":
                    location(args);
                    return true;
                case "chat":
                    guiAction(command, () => chat(args));
                    return true;
                case "form":
                    guiAction(command, () => form(args));
                    return true;
                case "click":
                    guiAction(command, () => click(args));
                    return true;
                case "set":
                    guiAction(command, () => set(args));
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// An exception of the connection or the form is shown as the GUI shows an error.
        /// </summary>
        static void guiAction(string command, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine($"{command}: {e.GetType().Name}: {e.Message}");
            }
        }

        /// <summary>
        /// sensor &lt;type&gt; &lt;values...&gt;: a reading of the phone's sensor of the type (its
        /// Android name, e.g. light, accelerometer, magnetic_field), with the type's number of values.
        /// </summary>
        static void sensor(string[] args)
        {
            SensorType type;
            float[] values;
            if (args.Length < 2 || !Enum.TryParse(args[0].Replace("_", ""), true, out type) || type == SensorType.All
                || !tryParseAll(args.Skip(1), out values) || (uint)type >= _valueCounts.Length || values.Length != _valueCounts[(int)type])
            {
                Console.WriteLine("usage: sensor <type> <values...>");
                return;
            }
            if (!SensorManager.Report(type, values))
                Console.WriteLine("sensor: the phone has no " + args[0] + " sensor");
        }

        static bool tryParseAll(IEnumerable<string> words, out float[] values)
        {
            var list = new List<float>();
            foreach (var word in words)
            {
                if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    values = null;
                    return false;
                }
                list.Add(value);
            }
            values = list.ToArray();
            return true;
        }

        /// <summary>
        /// battery &lt;percent&gt; &lt;none|ac|usb&gt;: the battery's level and the charger it is on.
        /// </summary>
        static void battery(string[] args)
        {
            var chargers = new[] { "none", "ac", "usb" };
            int percent;
            if (args.Length != 2 || !int.TryParse(args[0], out percent) || percent < 0 || percent > 100 || !chargers.Contains(args[1]))
            {
                Console.WriteLine("usage: battery <percent> <none|ac|usb>");
                return;
            }
            BatteryManager.Report(percent, Array.IndexOf(chargers, args[1]));
        }

        /// <summary>
        /// nfc &lt;tag id hex&gt; [text]: the phone's reader finds a tag (with an NDEF text record when
        /// a text is given), and Android starts the activity whose intent filter takes tags.
        /// </summary>
        static void nfc(string[] args)
        {
            byte[] id;
            if (args.Length < 1 || !tryParseHex(args[0], out id))
            {
                Console.WriteLine("usage: nfc <tag id hex> [text]");
                return;
            }
            if (!NfcAdapter.Present)
            {
                Console.WriteLine("nfc: the phone has no NFC reader");
                return;
            }
            var text = args.Length > 1 ? string.Join(" ", args.Skip(1)) : null;
            var activity = Type.GetType("Ozeki.Droid.Features.NFC.C.NFCDispatchActivity, Ozeki");
            if (activity == null)
            {
                Console.WriteLine("nfc: no activity found to handle " + NfcAdapter.ActionTagDiscovered);
                return;
            }
            var intent = new Intent(Application.Context, activity).AddFlags(ActivityFlags.NewTask);
            intent.PutExtra(NfcAdapter.ExtraTag, new Tag(id, text));
            intent.PutExtra(NfcAdapter.ExtraId, id);
            Application.Context.StartActivity(intent);
        }

        static bool tryParseHex(string text, out byte[] bytes)
        {
            bytes = null;
            text = text.Replace(":", "").Replace("-", "");
            if (text.Length == 0 || text.Length % 2 != 0)
                return false;
            try
            {
                bytes = Convert.FromHexString(text);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// location &lt;lat&gt; &lt;lon&gt;: a position fix of the phone.
        /// </summary>
        static void location(string[] args)
        {
            double lat, lon;
            if (args.Length != 2
                || !double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat) || lat < -90 || lat > 90
                || !double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon) || lon < -180 || lon > 180)
            {
                Console.WriteLine("usage: location <lat> <lon>");
                return;
            }
            FusedLocationProviderClient.Report(lat, lon);
        }

        static OzC find(string name)
        {
            var connection = OzConnectionManager.Instance.GetItems().FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (connection == null)
                Console.WriteLine("No connection named " + name);
            return connection;
        }

        /// <summary>
        /// chat &lt;connection&gt; &lt;text&gt;: the admin user's message into the connection, as the
        /// GUI's chat window hands it in.
        /// </summary>
        static void chat(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: chat <connection> <text>");
                return;
            }
            var connection = find(args[0]);
            if (connection == null)
                return;
            var message = new OzMessage { FromAddress = OzUserAdmin.Instance.Name, ToAddress = connection.Name, Text = string.Join(" ", args.Skip(1)) };
            var result = connection.In(new OzMessageDeliveryTask(message, connection.Name));
            Console.WriteLine($"chat: {connection.Name}: {result}");
        }

        /// <summary>
        /// form &lt;connection&gt; [&lt;tab&gt;]: prints the connection's test form, or the named tab
        /// of its page; its controls are numbered for click and set.
        /// </summary>
        static void form(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: form <connection> [<tab>]");
                return;
            }
            var connection = find(args[0]);
            if (connection == null)
                return;
            var tab = string.Join(" ", args.Skip(1));
            var gpc = tab == "" ? (connection as IOzTestFormProvider)?.GetTestGPC()
                : (connection as OzC_Chat)?.GetTabs(new OzHttpRequestParams()).FirstOrDefault(t => string.Equals(t.Title, tab, StringComparison.OrdinalIgnoreCase))?.Content;
            if (gpc == null)
            {
                Console.WriteLine(connection.Name + (tab == "" ? " has no test form" : " has no tab " + tab));
                return;
            }
            _form = gpc;
            print();
        }

        /// <summary>
        /// click &lt;control&gt;: clicks a button (or flips a switch) of the last printed form, named
        /// by its number or its label.
        /// </summary>
        static void click(string[] args)
        {
            var control = findControl(args.Length == 1 ? args[0] : string.Join(" ", args), "click <control>");
            if (control is OzGPC_Button button)
            {
                if (!button.Enabled)
                {
                    Console.WriteLine("click: " + button.Label + " is disabled");
                    return;
                }
                button.JS.CallOnClick(button);
            }
            else if (control is OzGPC_SwitchButton switchButton)
                switchButton.Switch(!switchButton.IsChecked);
            else if (control != null)
            {
                Console.WriteLine("click: control " + args[0] + " cannot be clicked");
                return;
            }
            if (control != null)
                print();
        }

        /// <summary>
        /// set &lt;control&gt; &lt;value&gt;: enters a value into a field (or on/off into a switch) of the
        /// last printed form.
        /// </summary>
        static void set(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: set <control> <value>");
                return;
            }
            var control = findControl(args[0], "set <control> <value>");
            var value = string.Join(" ", args.Skip(1));
            switch (control)
            {
                case null:
                    return;
                case OzGPC_NumberPickerInt picker:
                    int number;
                    if (!int.TryParse(value, out number) || number < picker.MinValue || number > picker.MaxValue)
                    {
                        Console.WriteLine($"set: a whole number from {picker.MinValue} to {picker.MaxValue}");
                        return;
                    }
                    picker.Value = number;
                    break;
                case OzGPC_TextArea area:
                    area.Value = value;
                    break;
                case OzGPC_SwitchButton switchButton when value == "on" || value == "off":
                    switchButton.Switch(value == "on");
                    break;
                default:
                    Console.WriteLine("set: control " + args[0] + " takes no such value");
                    return;
            }
            print();
        }

        static OzGPC findControl(string name, string usage)
        {
            if (_form == null)
            {
                Console.WriteLine("No form printed yet (form <connection> [<tab>])");
                return null;
            }
            if (string.IsNullOrEmpty(name))
            {
                Console.WriteLine("usage: " + usage);
                return null;
            }
            int number;
            if (int.TryParse(name, out number) && number >= 1 && number <= _controls.Count)
                return _controls[number - 1];
            var control = _controls.FirstOrDefault(c => string.Equals(label(c), name, StringComparison.OrdinalIgnoreCase));
            if (control == null)
                Console.WriteLine("No control " + name + " on the form");
            return control;
        }

        static string label(OzGPC control)
        {
            switch (control)
            {
                case OzGPC_Button button: return button.Label;
                case OzGPC_TextArea area: return area.Name;
                default: return null;
            }
        }

        /// <summary>
        /// The last printed form as it stands now, one part a line; the controls the user can act on
        /// are numbered [1], [2] ...
        /// </summary>
        static void print()
        {
            _controls.Clear();
            print(_form, "");
        }

        static void print(OzGPC gpc, string indent)
        {
            string line = null;
            switch (gpc)
            {
                case OzGPC_SectionTitle title:
                    line = "== " + string.Join(" ", title.Items.OfType<OzGPC_Label>().Select(l => l.Text)) + " ==";
                    break;
                case OzGPC_List list:
                    foreach (var item in list.Items)
                        print(item, list is OzGPC_Device || list == _form ? indent : indent + "  ");
                    return;
                case OzGPC_Label text:
                    line = text.Text;
                    break;
                case OzGPC_Button button:
                    _controls.Add(button);
                    line = $"[{_controls.Count}] <{button.Label}>" + (button.Enabled ? "" : " (disabled)");
                    break;
                case OzGPC_SwitchButton switchButton:
                    _controls.Add(switchButton);
                    line = $"[{_controls.Count}] switch: " + (switchButton.IsChecked ? "on" : "off");
                    break;
                case OzGPC_NumberPickerInt picker:
                    _controls.Add(picker);
                    line = $"[{_controls.Count}] number: {picker.Value} ({picker.MinValue}..{picker.MaxValue})";
                    break;
                case OzGPC_TextArea area:
                    _controls.Add(area);
                    Console.WriteLine($"{indent}[{_controls.Count}] {area.Name}:");
                    foreach (var areaLine in area.Value.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                        Console.WriteLine(indent + "    " + areaLine);
                    return;
                case OzGPC_Image image:
                    line = "(image " + image.File + ")";
                    break;
                case OzGPC_ItemTable table:
                    var rows = table.Rows().ToList();
                    if (rows.Count == 0)
                        line = "(no items)";
                    foreach (var row in rows)
                        Console.WriteLine(indent + "- " + columns(row));
                    break;
                case OzGPC_FormOpen _:
                case OzGPC_FormClose _:
                    return;
                default:
                    line = "(" + gpc.GetType().Name + ")";
                    break;
            }
            if (line == null)
                return;
            var tip = gpc.ToolTip as OzGPC_Label;
            Console.WriteLine(indent + line + (tip == null ? "" : " (?: " + tip.Text + ")"));
        }

        /// <summary>
        /// An item's [OzA_List] columns, "Name: value, ..."; its text when it has none.
        /// </summary>
        static string columns(object item)
        {
            var cells = item.GetType().GetProperties()
                .Select(p => new { Property = p, Column = p.GetCustomAttribute<OzA_ListAttribute>() })
                .Where(x => x.Column != null)
                .Select(x => (x.Column.Label ?? x.Column.Name) + ": " + x.Property.GetValue(item))
                .ToList();
            return cells.Count == 0 ? item.ToString() : string.Join(", ", cells);
        }
    }
}
