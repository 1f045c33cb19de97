/*
 * Runs an external export program on a Navisworks document, mirroring the percentages it prints in
 * a Navisworks progress bar and killing it if the user cancels. A license check comes before any
 * launch. Both constructors call InitializeRuntime first, and all text comes from numeric resource
 * ids. WriteWithHeader separately copies a file behind a random text header.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using System.Reflection;
using VWChecker;
using ResourceNamespace;
using SupportNamespace;

namespace ReportExport
{
	internal class ReportExporter
	{
		private bool isCanceled;
		private double scale;

		public void Notify(string text)
		{
		}
		
		/// <summary>
		/// Writes 28 random characters as a text header to targetPath, overwriting it, then appends
		/// sourcePath's bytes unchanged. Any failure returns false.
		/// </summary>
		private bool WriteWithHeader(string sourcePath,string targetPath)
		{
			try
			{
				byte[] content = File.ReadAllBytes(sourcePath);
				// Each of the 28 characters is picked independently, with repeats allowed, from
				// the characters of the resource string.
				string header=new string(Enumerable.Repeat((string)GetResourceString(1380), 28).Select(a=>a[random.Next(a.Length)]).ToArray());
				File.WriteAllText(targetPath, header);
				// Append mode makes the copied bytes follow the header just written rather than
				// replace it.
				using(FileStream stream = new FileStream(targetPath, FileMode.Append, FileAccess.Write, FileShare.None))
				using(BinaryWriter writer = new BinaryWriter(stream))
				writer.Write(content);
				return true;				
			}
			catch
			{
				
			}
			return false;
		}
		
		
		private void RunExport(string documentPath, string exportPath)
		{
			try
			{
				Progress progress = Autodesk.Navisworks.Api.Application.BeginProgress((string)GetResourceString(1508), (string)GetResourceString(1532));
				if(!VWLicense.License().clo())
				{
					Autodesk.Navisworks.Api.Application.EndProgress();
					System.Windows.Forms.MessageBox.Show((string)GetResourceString(268), (string)GetResourceString(384));
					return;
				}
				string licenseArgument=(string)GetResourceString(1614);
				using Process process = new Process();
				// The executable sits in the parent of this assembly's folder. The arguments join
				// the document path, export path, false and true with separators from resources.
				process.StartInfo = new ProcessStartInfo(){
					FileName=Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + (string)GetResourceString(1690),
					Arguments=string.Concat(new []{licenseArgument,(string)GetResourceString(1738), documentPath,(string)GetResourceString(1746), exportPath,(string)GetResourceString(1756),false.ToString(),(string)GetResourceString(1764),true.ToString()}),
					UseShellExecute = false,
					RedirectStandardOutput = true,
					CreateNoWindow = true
				};
				process.Start();
				using StreamReader output=process.StandardOutput;
				// Reads stdout line by line until the child closes it. Each ReadLine blocks.
				while(!output.EndOfStream)
				{
					string line=output.ReadLine();
					if(line.Contains(GetResourceString(1770).ToString()))
					{
						int colonIndex=line.IndexOf(':');
						int percentIndex=line.IndexOf('%');
						// For a line ending ": 45%", this takes "45", which becomes 0.45. If
						// parsing fails, the value stays 0. A line without a colon or '%' makes
						// Substring throw, and the catch below reports it.
						string percentText=line.Substring(colonIndex + 2, percentIndex - colonIndex - 2);
						int percentage=0;
						int.TryParse(percentText, out percentage);
						progress.Update(percentage/100.0);
					}
					// Cancel is only checked after a line arrives, so a silent child is not killed
					// until it prints again.
					if(progress.IsCanceled)
					{
						if(!process.HasExited) process.Kill();
						Autodesk.Navisworks.Api.Application.EndProgress();
						isCanceled = true;
						System.Windows.Forms.MessageBox.Show((string)GetResourceString(1792), (string)GetResourceString(1828));
						return;
					}
				}
				// Reached when stdout closes. The child's exit code is not examined.
				Autodesk.Navisworks.Api.Application.EndProgress();
			}
			catch(Exception e)
			{
				System.Windows.Forms.MessageBox.Show(e.Message);
				Autodesk.Navisworks.Api.Application.EndProgress();
			}			
		}
		
		public ReportExporter()
		{
			InitializeRuntime();
			this.scale = 1;
		}
		
		private static readonly Random random;
		
		/// <summary>
		/// The Random is created once and shared by every instance.
		/// </summary>
		static ReportExporter()
		{
			InitializeRuntime();
			random = new Random();
		}

		internal static object GetResourceString(int id)
		{
			return ResourceLookup.YARVIOICl(id);
		}

		internal static void InitializeRuntime()
		{
			ModelInitializer.W6QPHD5ze3LPF();
		}
	}
}
