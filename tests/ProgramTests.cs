/*
 * xUnit tests that run the oasToApiProxy entry point in-process against apigee.py listening on
 * port 9107. They check the console output and the request lines that apigee.py writes to stderr.
 * Specs creates a fresh temp folder, makes it the current directory, and writes two spec files and
 * one text file into it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

public class ProgramTests
{
    // Runs the program against stubs/apigee.py (found on PATH) and returns its output and the stand-in's log.
    static string Run(params string[] args)
    {
        // This must be set before the program's first API call, because the base URL is read only
        // once.
        Environment.SetEnvironmentVariable("APIGEE_URL", "http://127.0.0.1:9107/v1");
        var apigee = Process.Start(new ProcessStartInfo("apigee.py", "9107") { RedirectStandardError = true });
        var output = new StringWriter();
        Console.SetOut(output);
        Assembly.Load("oasToApiProxy").EntryPoint.Invoke(null, new object[] { args });
        // The process is killed before its stderr is read, so ReadToEnd can finish when the stream
        // closes.
        apigee.Kill();
        return output + apigee.StandardError.ReadToEnd();
    }

    static string Specs()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        Directory.SetCurrentDirectory(folder);
        var spec = "{\"swagger\":\"2.0\",\"info\":{\"title\":\"Orders\",\"version\":\"1\"},\"host\":\"h\",\"schemes\":[\"https\"],\"paths\":{}}";
        File.WriteAllText(Path.Combine(folder, "orders.v1.json"), spec);
        File.WriteAllText(Path.Combine(folder, "orders_v1.yaml"), spec); // same proxy name: imported as revision 2
        File.WriteAllText(Path.Combine(folder, "notes.txt"), spec);
        return folder;
    }

    [Fact]
    public void UsageNeedsSpecsFolderAndOrg()
    {
        Assert.Contains("Spec file path and Org name are required", Run("specs"));
    }

    [Fact]
    public void ImportsEachSpecAndSkipsOtherFiles()
    {
        var log = Run(Specs(), "org");
        Assert.Contains("import&name=orders_v1 HTTP/1.1\" 201", log);
        // The .txt file must not produce an import request.
        Assert.DoesNotContain("name=notes", log);
    }

    [Fact]
    public void DeploysToEachEnvironment()
    {
        var log = Run(Specs(), "org", "test,prod");
        Assert.Contains("/test/apis/orders_v1/revisions/1/deployments HTTP/1.1\" 200", log);
        Assert.Contains("/prod/apis/orders_v1/revisions/1/deployments HTTP/1.1\" 200", log);
        // The second file imports as revision 2, so this checks that revision 2 is also deployed.
        Assert.Contains("/prod/apis/orders_v1/revisions/2/deployments HTTP/1.1\" 200", log);
    }
}
