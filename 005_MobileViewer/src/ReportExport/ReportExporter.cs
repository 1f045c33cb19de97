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

		public void Notify(string o)
		{
		}
		
		/// <summary>
		/// Writes 28 random characters as a text header to s, overwriting it, then appends o's
		/// bytes unchanged. Any failure returns false.
		/// </summary>
		private bool WriteWithHeader(string o,string s)
		{
			try
			{
				byte[] v = File.ReadAllBytes(o);
				// Repeats one resource string 28 times and takes one character at a random
				// position from each copy.
				string x=new string(Enumerable.Repeat((string)GetResourceString(1380).ToString(), 28).Select(a=>a[random.Next(a.Length)]).ToArray());
				File.WriteAllText(s, x);
				using(FileStream z = new FileStream(s, FileMode.Append, FileAccess.Write, FileShare.None))
				using(BinaryWriter ai = new BinaryWriter(z))
				ai.Write(v);
				return true;				
			}
			catch
			{
				
			}
			return false;
		}
		
		
		private void RunExport(string o, string s)
		{
			try
			{
				Progress progress = (Progress)Autodesk.Navisworks.Api.Application.BeginProgress((string)GetResourceString(1508).ToString(), (string)GetResourceString(1532).ToString());
				if(!VWLicense.License().clo())
				{
					Autodesk.Navisworks.Api.Application.EndProgress();
					System.Windows.Forms.MessageBox.Show((string)GetResourceString(268), (string)GetResourceString(384));
					return;
				}
				string x=(string)GetResourceString(1614).ToString();
				using Process y = new Process();
				y.StartInfo = new ProcessStartInfo(){
					FileName=Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + (string)GetResourceString(1690).ToString(),
					Arguments=string.Concat(new []{(string)x,(string)GetResourceString(1738).ToString(), (string)o,(string)GetResourceString(1746).ToString(), (string)s,(string)GetResourceString(1756).ToString(),false.ToString(),(string)GetResourceString(1764).ToString(),true.ToString()}),
					UseShellExecute = false,
					RedirectStandardOutput = true,
					CreateNoWindow = true
				};
				y.Start();
				using StreamReader output=y.StandardOutput;
				// Cancellation is checked only after each output line, so it waits while the
				// converter prints nothing.
				while(!output.EndOfStream)
				{
					string ai=(string)output.ReadLine();
					if(ai.Contains(GetResourceString(1770).ToString()))
					{
						int aj=ai.IndexOf(':');
						int ak=ai.IndexOf('%');
						// Takes the text between ": " and "%"; for "x: 42%" that is "42", so
						// progress is 0.42. Unparsable text gives 0.
						object an=(string)ai.Substring(aj + 2, ak - aj - 2);
						int al=0;
						int.TryParse((string)an, out al);
						progress.Update(al/100.0);
					}
					if(progress.IsCanceled)
					{
						if(!y.HasExited) y.Kill();
						Autodesk.Navisworks.Api.Application.EndProgress();
						isCanceled = true;
						System.Windows.Forms.MessageBox.Show((string)GetResourceString(1792), (string)GetResourceString(1828));
						return;
					}
				}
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
		
		/// <summary>
		/// One shared instance, so objects created in quick succession don't repeat the same
		/// sequence.
		/// </summary>
		private static readonly Random random;
		
		static ReportExporter()
		{
			InitializeRuntime();
			random = new Random();
		}

		internal static object GetResourceString(int o)
		{
			return ResourceLookup.YARVIOICl(o);
		}

		internal static void InitializeRuntime()
		{
			ModelInitializer.W6QPHD5ze3LPF();
		}
	}
}
