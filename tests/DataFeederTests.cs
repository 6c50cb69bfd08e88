/*
 * Tests for DataFeeder that need no device: how Init reports failures through the static,
 * replaceable DataFeeder.MessageBox, how item attributes resolve through a ref attribute, and how
 * StepPB advances a progress bar from different threads. RecordingBox is swapped in as
 * DataFeeder.MessageBox so that failures can be counted rather than shown. Because that property
 * is static, each test sets it before it relies on it.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Xml;
using Configurator;
using Xunit;

/// <summary>
/// Records each box instead of showing it.
/// </summary>
public class RecordingBox : IMessageBox
{
    /// <summary>
    /// Holds each shown text in order. Captions, buttons and images are dropped, so tests compare
    /// on text and count alone.
    /// </summary>
    public readonly List<string> Texts = new List<string>();

    /// <summary>
    /// The box stays installed for every DataFeeder until something replaces it. It is returned so
    /// the caller can inspect Texts.
    /// </summary>
    public static RecordingBox Install()
    {
        var box = new RecordingBox();
        DataFeeder.MessageBox = box;
        return box;
    }

    public MessageBoxResult Show(string messageBoxText)
    {
        Texts.Add(messageBoxText);
        return MessageBoxResult.OK;
    }

    /// <summary>
    /// Every overload forwards to the one-argument Show, so each one records the same way.
    /// </summary>
    public MessageBoxResult Show(string messageBoxText, string caption) => Show(messageBoxText);

    public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) => Show(messageBoxText);

    public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage boxImage) => Show(messageBoxText);
}

public class DataFeederTests
{
    [Fact]
    public void InitWithoutAPortShowsWhyThroughTheMessageBox()
    {
        // Standard error is swapped for a StringWriter so the default box's output can be checked.
        // The finally block restores it even when an assertion fails.
        var error = new StringWriter();
        var standardError = System.Console.Error;
        System.Console.SetError(error);
        try
        {
            // Set explicitly because another test may have left a RecordingBox installed.
            DataFeeder.MessageBox = new DefaultMessageBox();
            Assert.False(new DataFeeder().Init("", 9600, Parity.None, 8, StopBits.One, 1, 100));
        }
        finally
        {
            System.Console.SetError(standardError);
        }
        // The expected text has the form caption, colon, message, which is what the MessageBox
        // stub writes.
        Assert.Contains("Ошибка: Порт не задан", error.ToString());

        var box = RecordingBox.Install();
        var feeder = new DataFeeder();
        // With the trailing true argument, the failure is expected to stay silent: Init still
        // returns false but no text is recorded.
        Assert.False(feeder.Init("", 9600, Parity.None, 8, StopBits.One, 1, 100, true));
        Assert.Empty(box.Texts);
        // A port name that cannot be opened also fails. Without that argument, it shows exactly
        // one box.
        Assert.False(feeder.Init("/nonexistent/tty", 9600, Parity.None, 8, StopBits.One, 1, 100));
        Assert.Single(box.Texts);
    }

    [Fact]
    public void ItemAttributesFollowOneLevelOfRef()
    {
        var project = new XmlDocument();
        // Two items share number 1, and ref='1' is expected to resolve to the first of them (mul
        // 0.1), not the second. Item 3 refers to number 9, which no item has.
        project.LoadXml("<project><item number='1' mul='0.1'/><item number='1' mul='5'/><item number='2' ref='1'/><item number='3' ref='9' mul='2'/></project>");
        XmlNodeList items = project.SelectNodes("//item");
        var referring = (XmlElement)items[2];
        var unresolved = (XmlElement)items[3];

        // The referring item has no mul of its own, so the value comes from the first item
        // numbered 1.
        Assert.Equal("0.1", DataFeeder.GetItemAttribute(referring, "mul"));
        // Setting through a referring item is expected to write on its target and leave the
        // referring item itself without the attribute.
        DataFeeder.SetItemAttribute(referring, "read", "42");
        Assert.Equal("42", ((XmlElement)items[0]).GetAttribute("read"));
        Assert.False(referring.HasAttribute("read"));

        // When the ref finds no item, the item's own attributes are used for both reading (mul 2)
        // and writing (read 7).
        Assert.Equal("2", DataFeeder.GetItemAttribute(unresolved, "mul"));
        DataFeeder.SetItemAttribute(unresolved, "read", "7");
        Assert.Equal("7", unresolved.GetAttribute("read"));
    }

    [Fact]
    public void StepPBStepsFromItsOwnThreadAndFromAnother()
    {
        // With Step 1, each StepPB call should raise Value by one: 0, then 1, then 2.
        var bar = new System.Windows.Forms.ProgressBar { Step = 1 };
        var form = new System.Windows.Forms.Form();
        form.Controls.Add(bar);
        // The form runs its own message loop on another thread. Waiting for Shown ensures its
        // handle exists before Invoke is used, and the 10 s bound turns a hang into a failure.
        var shown = new ManualResetEvent(false);
        form.Shown += (sender, e) => shown.Set();
        var ui = new Thread(() => System.Windows.Forms.Application.Run(form));
        ui.Start();
        Assert.True(shown.WaitOne(10000));

        var feeder = new DataFeeder();
        // This call is made from the test thread, not from the thread that owns the bar.
        feeder.StepPB(bar);
        Assert.Equal(1, bar.Value);
        // This call runs on the bar's own thread via Invoke.
        form.Invoke(new System.Action(() => feeder.StepPB(bar)));
        Assert.Equal(2, bar.Value);

        // Close is marshalled to the UI thread, and Join waits for Application.Run to return so
        // the thread does not outlive the test.
        form.Invoke(new System.Action(form.Close));
        ui.Join();
    }
}
