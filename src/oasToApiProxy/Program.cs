/*
 * Turns every OpenAPI spec file in a folder into an API proxy bundle and uploads it to the
 * organisation given on the command line. For each spec, a cmd shell runs openapi2apigee to
 * generate a proxy folder next to the executable. The folder's apiproxy directory is then zipped,
 * and the zip is uploaded through ApiCalls. When environments are given, the latest revision is
 * deployed to them, and the generated folder is removed.
 */
using ApiAccessLayer;
using ApiAccessLayer.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace oasToApiProxy
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.Title = "OAS To API PROXY BUNDLE CREATOR - v1.0.0.0. Last Updated: 6/14/2019";

            int numOfParametersRequired = 2;

            if (args.Length < numOfParametersRequired)
            {
                Console.WriteLine("Spec file path and Org name are required");
                return;
            }

            string specsDirectory = args[0];
            string org = args[1];
            List<string> envs = new List<string>();

            // An optional third argument holds environment names, comma-separated; "test,prod"
            // gives ["test", "prod"].
            if (args.Length > 2)
            {
                if (args[2].Contains(","))
                {
                    envs = args[2].Split(',').ToList();
                }
                else
                {
                    envs = new List<string>() { args[2] };
                }
            }

            var allSpecs = new DirectoryInfo(specsDirectory);
            var extensions = new[] { ".json", ".yml", ".yaml" };

            // Only files directly in the folder are read, and the extension check ignores case.
            var specsWithExtensions = allSpecs
                .GetFiles()
                .Where(f => extensions.Contains(f.Extension.ToLower()))
                .ToList();

            foreach (var item in specsWithExtensions)
            {
                var specNameWithNoExtension = Path.GetFileNameWithoutExtension(item.FullName);
                var specFileName = Path.GetFileName(item.FullName);
                Console.WriteLine("Processing: " + specFileName);

                // Standard input is redirected so the command can be typed into the shell. Closing
                // it below ends the shell, so WaitForExit returns once the generator finishes.
                var process = Process.Start(new ProcessStartInfo
                {
                    FileName = "cmd",
                    RedirectStandardInput = true,
                    UseShellExecute = false
                });
                // Dots in the file name become underscores, so "petstore.v1.yaml" yields the proxy
                // name "petstore_v1".
                var apiProxyName = specNameWithNoExtension.Replace('.', '_').Split('.')[0];
                var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var commandToRun = "openapi2apigee generateApi \"" + apiProxyName + "\" -s \"" + Path.Combine(specsDirectory, specFileName) + "\" -d \"" + path + "\"";

                process.StandardInput.WriteLine(commandToRun);
                
                var apiProxiesDirectory = Path.Combine(path, apiProxyName, "apiproxy");
                var apiProxyZipPath = Path.Combine(path, apiProxyName, "apiproxy.zip");

                process.StandardInput.Close();
                process.WaitForExit();
                
                //Create bundle
                if (!File.Exists(apiProxyZipPath))
                {
                    // If no zip exists yet, the run pauses five seconds. An existing zip is
                    // deleted, because CreateFromDirectory throws when the target file already
                    // exists.
                    Thread.Sleep(5000);
                }
                else
                {
                    File.Delete(apiProxyZipPath);
                }

                if (Directory.Exists(apiProxiesDirectory))
                {
                    // Including the base directory puts every entry under "apiproxy/" inside the
                    // zip.
                    ZipFile.CreateFromDirectory(apiProxiesDirectory, apiProxyZipPath, CompressionLevel.Optimal, true);
                }

                if (File.Exists(apiProxyZipPath))
                {
                    var api = ApiCalls.UploadApiProxyBundleToApigee(org, apiProxyName, apiProxyZipPath);
                    if (envs.Any())
                    {
                        foreach (var env in envs)
                        {
                            // Proxy metadata is fetched again for each environment, and the last
                            // revision in its list is deployed.
                            var importSucceeded = ApiCalls.GetApiProxyAsync(org, apiProxyName);
                            ApiProxyWithMetadata apiProxy = importSucceeded.GetAwaiter().GetResult();
                            if (apiProxy != null && apiProxy.revision.Any())
                            {
                                var deployed = ApiCalls.DeployApiProxy(org, env, apiProxyName, apiProxy.revision.Last());
                            }

                            var apiRootDirectory = Path.Combine(path, apiProxyName);
                            if (Directory.Exists(apiRootDirectory))
                            {
                                // This deletes the whole generated folder, the zip included.
                                Directory.Delete(apiRootDirectory, true);
                            }
                        }
                    }
                }
            }
        }
    }
}
