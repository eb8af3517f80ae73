// Stand-in for the phone (not an Android API): the SMS device command (an SMS arrives on a SIM) and
// the commands of the GUI front end that list, show, configure and send through the kernel's connections.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.Runtime;
using Ozeki;

namespace Device
{
    public static class SmsCommands
    {
        /// <summary>
        /// Runs sms, list, show, config, send, and connect/disconnect (the GUI's connect button); false for any other command. The words may start with the
        /// command itself.
        /// </summary>
        public static bool Handle(string command, string[] words)
        {
            var args = words.Length > 0 && words[0] == command ? words.Skip(1).ToArray() : words;
            switch (command)
            {
                case "sms":
                    if (args.Length < 3 || !int.TryParse(args[0], out var slot))
                    {
                        Console.WriteLine("usage: sms <slot> <from> <text>");
                        return true;
                    }
                    try
                    {
                        Radio.Receive(slot, args[1], string.Join(" ", args.Skip(2)));
                    }
                    catch (ArgumentException e)
                    {
                        Console.WriteLine("sms: " + e.Message);
                    }
                    return true;

                case "list":
                    foreach (var connection in OzConnectionManager.Instance.GetItems())
                        Console.WriteLine($"{connection.Name} ({niceName(connection.GetType())}): {connection.ConnectionState}");
                    return true;

                case "show":
                    if (args.Length < 1)
                    {
                        Console.WriteLine("usage: show <connection>");
                        return true;
                    }
                    show(args[0]);
                    return true;

                case "config":
                    if (args.Length != 1 && args.Length < 3)
                    {
                        Console.WriteLine("usage: config <connection> [<field> <value>]");
                        return true;
                    }
                    config(args[0], args.Length > 1 ? args[1] : null, string.Join(" ", args.Skip(2)));
                    return true;

                case "send":
                    if (args.Length < 3)
                    {
                        Console.WriteLine("usage: send <connection> <to> <text>");
                        return true;
                    }
                    send(args[0], args[1], string.Join(" ", args.Skip(2)));
                    return true;

                case "connect":
                case "disconnect":
                    if (args.Length < 1)
                    {
                        Console.WriteLine($"usage: {command} <connection>");
                        return true;
                    }
                    var target = find(args[0]);
                    if (target != null && command == "connect")
                        target.Connect();
                    else if (target != null)
                        target.Disconnect("");
                    return true;

                default:
                    return false;
            }
        }

        static OzC find(string name)
        {
            var connection = OzConnectionManager.Instance.GetItems().FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (connection == null)
                Console.WriteLine("No connection named " + name);
            return connection;
        }

        static string niceName(Type type)
        {
            return type.GetCustomAttribute<OzA_NiceTypeNameAttribute>(false)?.NiceName ?? type.Name;
        }

        /// <summary>
        /// Prints the connection's details table: each [OzA_Details_ControlTable] property with its
        /// section, label and value.
        /// </summary>
        static void show(string name)
        {
            var connection = find(name);
            if (connection == null)
                return;
            Console.WriteLine($"{connection.Name} ({niceName(connection.GetType())}): {connection.ConnectionState}");
            foreach (var property in connection.GetType().GetProperties())
            {
                var details = property.GetCustomAttributes<OzA_Details_ControlTableAttribute>().FirstOrDefault();
                if (details == null)
                    continue;
                string value;
                try
                {
                    value = Convert.ToString(property.GetValue(connection));
                }
                catch (TargetInvocationException e)
                {
                    value = "(" + e.InnerException?.Message + ")";
                }
                Console.WriteLine($"  {details.Section} / {details.Label ?? details.Name ?? property.Name}: {value}");
            }
        }

        /// <summary>
        /// The connection's settings form as the GUI draws it: the [OzA_Form] fields of the connection
        /// and of its config, and those of their sub-forms, each with its label and value. With a
        /// field and a value, sets the field and hands the changed settings to the kernel.
        /// </summary>
        static void config(string name, string field, string value)
        {
            var connection = find(name);
            if (connection == null)
                return;
            var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
            var fields = formFields(connection, visited).Concat(formFields(connection.Config, visited)).ToList();
            if (field == null)
            {
                Console.WriteLine(connection.Name + " settings:");
                foreach (var (owner, property, form) in fields)
                    Console.WriteLine($"  {property.Name} ({label(form, property)}): {Convert.ToString(property.GetValue(owner), CultureInfo.InvariantCulture)}");
                return;
            }

            var (target, setting, attribute) = fields.FirstOrDefault(f => string.Equals(f.Property.Name, field, StringComparison.OrdinalIgnoreCase));
            if (setting == null || setting.SetMethod?.IsPublic != true || attribute.Type == typeof(OzGPC_Label))
            {
                Console.WriteLine($"config: {connection.Name} has no field {field} to set");
                return;
            }
            object parsed;
            try
            {
                var type = setting.PropertyType;
                parsed = type.IsEnum ? Enum.Parse(type, value, true)
                    : type == typeof(TimeSpan) ? TimeSpan.Parse(value, CultureInfo.InvariantCulture)
                    : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
            {
                Console.WriteLine($"config: {setting.Name} takes a {setting.PropertyType.Name} value, not {value}");
                return;
            }
            var old = setting.GetValue(target);
            setting.SetValue(target, parsed);
            if (OzConnectionManager.Instance.Update(connection))
                Console.WriteLine($"config: {connection.Name} {setting.Name}: {Convert.ToString(setting.GetValue(target), CultureInfo.InvariantCulture)}");
            else
                setting.SetValue(target, old);
        }

        /// <summary>
        /// The object's [OzA_Form] properties; a property whose value has such properties itself is
        /// a sub-form, whose fields are given in its place.
        /// </summary>
        static IEnumerable<(object Owner, PropertyInfo Property, OzA_FormAttribute Form)> formFields(object owner, HashSet<object> visited)
        {
            if (owner == null || !visited.Add(owner))
                yield break;
            foreach (var property in owner.GetType().GetProperties())
            {
                var form = property.GetCustomAttributes<OzA_FormAttribute>().FirstOrDefault();
                if (form == null)
                    continue;
                var value = property.GetValue(owner);
                if (value != null && value.GetType().GetProperties().Any(p => p.IsDefined(typeof(OzA_FormAttribute))))
                {
                    foreach (var subField in formFields(value, visited))
                        yield return subField;
                }
                else
                    yield return (owner, property, form);
            }
        }

        static string label(OzA_FormAttribute form, PropertyInfo property)
        {
            return new[] { form.Label, form.After }.FirstOrDefault(text => !string.IsNullOrEmpty(text)) ?? property.Name;
        }

        /// <summary>
        /// Hands a message into the connection as the GUI's compose window does.
        /// </summary>
        static void send(string name, string to, string text)
        {
            var connection = find(name);
            if (connection == null)
                return;
            var message = new OzMessage { ToAddress = to, Text = text };
            var result = connection.In(new OzMessageDeliveryTask(message, to));
            Console.WriteLine($"send: message {message.ID} to {to} through {connection.Name}: {result}");
        }
    }
}
