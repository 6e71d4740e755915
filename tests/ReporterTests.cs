/*
 * Two tests. One feeds console lines to ExampleReporter.Main against the local server and compares
 * everything it prints. The other points JIRA_URL at a loopback port where no server is expected
 * and checks that CreateIssue still clears IsBusy.
 */
using System;
using System.IO;
using CyveVio;
using JiraRestLibrary;
using UnityEngine;
using Xunit;

// One class: both tests set the process-wide JIRA_URL.
public class ReporterTests
{
    [Fact]
    public void DialogSendsReport()
    {
        string log = Path.GetTempFileName();
        // Three bytes, the size the expected output shows for the attached log.
        File.WriteAllText(log, "log");
        // F3 twice, Tab, Escape; an empty summary, then an empty description; then a report.
        Console.SetIn(new StringReader("F3\nF3\nTab\nEscape\nF3\nTab\nd\nReturn\nEscape\nF3\na\"\nReturn\nTab\nb/c\\d\nKeypadEnter"));
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        ExampleReporter.Main(new[] { log });
        Assert.Equal($$"""
        Report dialog open
        Report dialog closed
        Report dialog open
        Report dialog closed
        Report dialog open
        GAME-1 created: {"project":{"key":"GAME"},"issuetype":{"name":"Bug"},"summary":"[Example] a\u0027","description":"b|c|d","priority":{"name":"High"},"customfield_10000":"1.0"}
        GAME-1 attached: Screenshot.png (0 bytes)
        GAME-1 attached: {{Path.GetFileName(log)}} (3 bytes)
        Report dialog closed
        """, output.ToString().TrimEnd());
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void UnreachableServerLeavesConnectionIdle()
    {
        Environment.SetEnvironmentVariable("JIRA_URL", "http://127.0.0.1:9");
        JiraRest connection = new JiraRest("user", "token", "", "GAME") { IsBusy = true };
        connection.CreateIssue(new JiraRest.Issue("s", "d", "High"));
        Assert.False(connection.IsBusy);
    }
}
