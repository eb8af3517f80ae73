// Stand-in for the phone (not an Android API): the SMS device command (an SMS arrives on a SIM) and
// the commands of the GUI front end that list, show and send through the kernel's connections.
using System;
using System.Linq;
using System.Reflection;
using Android.Runtime;
using Ozeki;

namespace Device
{
    public static class SmsCommands
    {
        /// <summary>
        /// Runs sms, list, show, send, and connect/disconnect (the GUI's connect button); false for any other command. The words may start with the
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
