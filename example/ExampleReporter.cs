/*
 * Runs the reporter as a console program: Main starts a local server, points JIRA_URL at it and
 * then runs one frame per input line. The constructor fills the base class's private fields by
 * reflection, as a scene would, and then calls Start. A line naming a KeyCode presses that key for
 * one frame, and any other line is typed into the focused field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.UI;
using static JiraRestLibrary.JiraRest;

namespace CyveVio
{
    // The start: plays Unity's part and a game's.
    public class ExampleReporter : JiraReporter
    {
        GameObject m_CreatingObject = new();
        string[] m_LogPaths;

        public ExampleReporter(string[] logPaths)
        {
            m_LogPaths = logPaths;
            // Unity sets these from the scene.
            Summary = new InputField();
            SetField("MenuToggle", new GameObject());
            SetField("CreatingObject", m_CreatingObject);
            SetField("Description", new InputField());
            SetField("Preview", new RawImage());
            SetField("UploadLog", new Toggle { isOn = true });
            // Value 1 selects the second option, High, which is the priority the test expects in
            // the created issue.
            SetField("Priority", new Dropdown
            {
                options = { new Dropdown.OptionData { text = "Low" }, new Dropdown.OptionData { text = "High" } },
                value = 1,
            });
            Start();
        }

        void SetField(string name, object value)
        {
            // Only fields declared on JiraReporter itself are found, so a wrong name makes
            // GetField return null and SetValue throw.
            typeof(JiraReporter).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, value);
        }

        protected override string GetProjectKey() { return "GAME"; }
        protected override void OnPopupShow() { Console.WriteLine("Report dialog open"); }
        protected override void OnPopupClosed() { Console.WriteLine("Report dialog closed"); }
        protected override List<CustomField> GetCustomFields() { return [new CustomField("customfield_10000", "1.0")]; }
        protected override string[] GetAttachmentPaths() { return m_LogPaths; }
        protected override string GetSummaryPrefix() { return "[Example] "; }

        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:8080";
            using WebApplication server = JiraServer.Start(url);
            Environment.SetEnvironmentVariable("JIRA_URL", url);
            ExampleReporter reporter = new ExampleReporter(args);
            string line;
            // Frames go on after the input while a report is still being sent.
            while ((line = Console.ReadLine()) != null || reporter.m_CreatingObject.activeInHierarchy)
            {
                // Cleared every frame, so a key counts as pressed only in the frame of its own
                // line.
                Input.Keys.Clear();
                if (line != null && Enum.IsDefined(typeof(KeyCode), line))
                {
                    Input.Keys.Add(Enum.Parse<KeyCode>(line));
                }
                else
                {
                    // With no field focused the text is dropped, and once input has ended line is
                    // null and appends nothing.
                    InputField.Focused?.text += line;
                }
                reporter.Update();
            }
        }
    }
}
