using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Helpers for driving the forms from tests: private members by name, a message pump, and a
    /// watcher that answers the dialogs the code opens.
    /// </summary>
    public static class Ui
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        static Ui()
        {
            // Settings files of the parts go below a folder of the tests, not the user's.
            string strConfig = Path.Combine(Path.GetTempPath(), "cityviewer-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strConfig);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", strConfig);
            TempRoot = strConfig;
        }

        /// <summary>A folder for the tests' files; reading it also moves the settings folder there.</summary>
        public static string TempRoot { get; private set; }

        public static string NewFolder()
        {
            string strDir = Path.Combine(TempRoot, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            return strDir;
        }

        public static T Get<T>(object obj, string strName)
        {
            Type type = obj as Type ?? obj.GetType();
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(strName, Any);
                if (field != null) return (T)field.GetValue(obj is Type ? null : obj);
                PropertyInfo prop = t.GetProperty(strName, Any);
                if (prop != null) return (T)prop.GetValue(obj is Type ? null : obj, null);
            }
            throw new MissingMemberException(type.Name, strName);
        }

        public static object Call(object obj, string strName, params object[] args)
        {
            Type type = obj as Type ?? obj.GetType();
            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo method = t.GetMethods(Any).FirstOrDefault(m => m.Name == strName && m.GetParameters().Length == args.Length);
                if (method != null) return method.Invoke(obj is Type ? null : obj, args);
            }
            throw new MissingMethodException(type.Name, strName);
        }

        /// <summary>A string of a part's Properties.Resources.</summary>
        public static string Res(Type typeInPart, string strName)
        {
            Type res = typeInPart.Assembly.GetTypes().First(t => t.Name == "Resources" && t.Namespace != null && t.Namespace.EndsWith(".Properties"));
            return (string)res.GetProperty(strName, Any).GetValue(null, null);
        }

        /// <summary>Pumps messages until the condition holds or the time runs out.</summary>
        public static bool WaitFor(Func<bool> condition, int iMilliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(iMilliseconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                global::System.Threading.Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// While it lives, every newly opened form except the ones open at its start is handed to
        /// the answer (on the UI thread, also inside modal loops) and then closed unless the answer
        /// returns false. Seen keeps every such form's type and title, in order.
        /// </summary>
        public sealed class DialogWatcher : IDisposable
        {
            private readonly Timer _timer = new Timer { Interval = 100 };
            private readonly HashSet<Form> _handled;
            public readonly List<Form> Seen = new List<Form>();

            public DialogWatcher(Func<Form, bool> answer = null)
            {
                _handled = new HashSet<Form>(Application.OpenForms.Cast<Form>());
                _timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (_handled.Contains(form) || !form.Visible) continue;
                        _handled.Add(form);
                        Seen.Add(form);
                        if (answer == null || answer(form)) form.Close();
                    }
                };
                _timer.Start();
            }

            public void Dispose()
            {
                _timer.Stop();
                _timer.Dispose();
            }
        }
    }
}
