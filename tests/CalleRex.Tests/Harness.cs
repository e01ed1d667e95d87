using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalleRex.Tests
{
    // Each test runs in a fresh working folder: the program keeps its marker, temp tiles and
    // log.txt under the current folder, and its settings beside the assembly.
    public abstract class Harness : IDisposable
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        // The start page's address for pixels 300..1000 by 200..700 at zoom 3, as the browser
        // gives it with its "?" escaped.
        protected const string Step2 = "about:step2.html%3Fxleft=300&yleft=200&xright=1000&yright=700&zoom=3&maptype=卫星&lngMin=-127.265625&latMax=80.872827&lngMax=-4.21875&latMin=49.382372";

        protected static readonly string SettingsPath = AppDomain.CurrentDomain.BaseDirectory + "syscontrol.xml";

        protected readonly string Work;

        private mainFrm form;

        protected Harness()
        {
            this.Work = Path.Combine(Path.GetTempPath(), "CalleRexTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Work);
            Environment.CurrentDirectory = this.Work;
        }

        public void Dispose()
        {
            if (this.form != null)
            {
                this.form.Dispose();
            }
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(this.Work, true);
        }

        protected static object Get(object target, string name)
        {
            return target.GetType().GetField(name, Any).GetValue(target);
        }

        protected static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, Any).SetValue(target, value);
        }

        protected static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, Any).Invoke(target, args);
        }

        // Writes syscontrol.xml through the settings dialog's own writer.
        protected static void WriteSettings(string yesOrNo, string tempSaveDir, int speed, int boxX, int boxY, string ieCache)
        {
            typeof(setFrm).GetMethod("writeXML", Any).Invoke(null, new object[] { yesOrNo, tempSaveDir, speed, boxX, boxY, ieCache });
        }

        // The main window, created and loaded as Program starts it.
        protected mainFrm StartProgram()
        {
            this.form = new mainFrm();
            this.form.Show();
            return this.form;
        }

        // Raises DocumentCompleted on the form's browser as the browser does after a navigation.
        protected static void Navigate(mainFrm frm, string url)
        {
            Uri uri = new Uri(url);
            typeof(WebBrowser).GetMethod("OnDocumentCompleted", Any).Invoke(Get(frm, "webBrowser1"), new object[] { new WebBrowserDocumentCompletedEventArgs(uri) });
        }

        // Answers the next folder dialog as a user would: picks the folder and clicks OK, or
        // clicks Cancel when folder is null.
        protected static void AnswerFolderDialog(string folder)
        {
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                Form dialogForm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm");
                if (dialogForm == null)
                {
                    return;
                }
                timer.Dispose();
                FolderBrowserDialog dialog = (FolderBrowserDialog)dialogForm.GetType().GetField("owner", Any).GetValue(dialogForm);
                if (folder != null)
                {
                    dialog.SelectedPath = folder;
                }
                ((Button)Get(dialog, folder != null ? "okButton" : "cancelButton")).PerformClick();
            };
            timer.Start();
        }

        // Mono's WebBrowser has no engine here and drops the page text it is given; this stands
        // in for the browser's document and keeps the last page text set.
        protected static PageRecorder RecordPages(mainFrm frm)
        {
            FieldInfo host = typeof(WebBrowser).BaseType.GetField("webHost", Any);
            PageRecorder recorder = new PageRecorder(host.FieldType);
            host.SetValue(Get(frm, "webBrowser1"), recorder.GetTransparentProxy());
            return recorder;
        }

        public class PageRecorder : RealProxy
        {
            private readonly PageRecorder root;

            public string Page;

            public PageRecorder(Type type) : this(type, null)
            {
            }

            private PageRecorder(Type type, PageRecorder root) : base(type)
            {
                this.root = root ?? this;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                MethodInfo method = (MethodInfo)call.MethodBase;
                object result = null;
                if (method.Name == "set_OuterHTML")
                {
                    this.root.Page = (string)call.Args[0];
                }
                else if (method.ReturnType.IsInterface)
                {
                    result = new PageRecorder(method.ReturnType, this.root).GetTransparentProxy();
                }
                else if (method.ReturnType.IsValueType && method.ReturnType != typeof(void))
                {
                    result = Activator.CreateInstance(method.ReturnType);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
