using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace RenneMex
{
    class pyUtils
    {
        /// <summary>
        /// Runs the code with the Python environment beside the entry executable. Returns stdout,
        /// with stderr appended after " Error: " when non-empty.
        /// </summary>
        public static string runPythonCode(string pythonCode) {
            
            //Get the path of the Python interpreter installed with ArcGIS Pro
            var exePath = Path.GetDirectoryName(new Uri(Assembly.GetEntryAssembly().Location).AbsolutePath);
            if (exePath == null) return null;
            // Uri.AbsolutePath percent-encodes characters such as spaces, and this reverses that.
            exePath = Uri.UnescapeDataString(exePath);
            exePath = Path.Combine(exePath, "Python\\envs\\arcgispro-py3");
            string sPathToPython = Path.Combine(exePath, "python.exe");
            //Specify the Arguments/Options to be passed to Python - in this case
            //the code that we want to run
            ProcessStartInfo start = new ProcessStartInfo(sPathToPython);
            // ArgumentList quotes each item, so the code needs no manual escaping.
            start.ArgumentList.Add("-c");
            start.ArgumentList.Add(pythonCode ?? string.Empty);
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            using Process process = new Process();
            process.StartInfo = start;
            process.Start();
            //Get the output from the code; stderr is read alongside, so neither pipe fills up
            var errTask = process.StandardError.ReadToEndAsync();
            string result = process.StandardOutput.ReadToEnd();
            string err = errTask.Result;
            process.WaitForExit();
            if (!String.IsNullOrEmpty(err))
            {
                result = String.Format("{0} Error: {1}", result, err);
            }
            return result;
        }
    }
}
