/*
 * Builds a fixed-size window whose Start button silently removes an installed application and then
 * reports what happened. The click handler writes a batch file into the current directory. The
 * batch runs quiet msiexec uninstalls by product code, then calls Uninstall.exe under each Program
 * Files root. The handler runs the batch hidden, waits for it to exit, and then renames the
 * per-user data folder so the data is kept but no longer found. Progress and any exception text
 * collect in a shared StringBuilder through the two Log overloads, and are copied into the output
 * box only once the run ends.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace MPMMCleanUp
    {
    /// <summary>
    /// Summary description for Form1.
    /// </summary>
       
    public class Form1 : System.Windows.Forms.Form
    		{
        /// <summary>
        /// Required designer variable.
        /// </summary>
        
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.TextBox txtRes;
        private System.Windows.Forms.Label label1;
        
        private System.ComponentModel.Container components = null;
        
        /// <summary>
        /// Recreated on every Start click, so each run's output replaces the previous one; it is
        /// null until the first click, so Log must not be called before btnStart_Click assigns it.
        /// </summary>
        private StringBuilder logger;
        
        public Form1()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
    		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
            			{
            // Only release the designer container when called from Dispose(), not from the
            // finalizer.
            if ( disposing )
            {
                if (components != null) 
            			{
                    components.Dispose();
            			}
            		}
            base.Dispose( disposing );
    		}

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        	    this.btnStart = new System.Windows.Forms.Button();
        	    this.txtRes = new System.Windows.Forms.TextBox();
        	    this.label1 = new System.Windows.Forms.Label();
              this.SuspendLayout();
              // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(224, 24);
            this.btnStart.Name = "btnStart";
            this.btnStart.TabIndex = 0;
            this.btnStart.Text = "&Start";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // txtRes
            // 
            this.txtRes.Location = new System.Drawing.Point(8, 80);
            this.txtRes.Multiline = true;
            this.txtRes.Name = "txtRes";
            this.txtRes.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtRes.Size = new System.Drawing.Size(552, 168);
            this.txtRes.TabIndex = 1;
            this.txtRes.Text = "This tool will uninstall MPMM.\r\n\r\nPlease press \"Start\" to continue.";
        	    //
        	    // label1
        	    //
        	    this.label1.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
        	    this.label1.Location = new System.Drawing.Point(8, 64);
        	    this.label1.Name = "label1";
        	    this.label1.Size = new System.Drawing.Size(100, 16);
        	    this.label1.TabIndex = 3;
        	    this.label1.Text = "Output:";
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(568, 266);
        	    this.Controls.Add(this.label1);
            this.Controls.Add(this.txtRes);
            this.Controls.Add(this.btnStart);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(576, 300);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(576, 300);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MPMM Clean Up Tool";
            this.ResumeLayout(false);

        }
        #endregion


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main() 
            			{
        	    Application.Run(new Form1());
        	}
    		
    		/// <summary>
    		/// Adds an empty line, used to separate steps in the output.
    		/// </summary>
    		private void Log()
    			{
    			logger.Append(Environment.NewLine);
    			}
    		private void Log(string info)
    			{
    			// Each entry ends with a newline, so "Starting clean up" is stored as "Starting
    			// clean up\r\n" on Windows.
    			logger.Append(string.Format("{0}{1}", info, Environment.NewLine));
    			}
    		private void btnStart_Click(object sender, System.EventArgs e)
    			{
    		   // The outer try/finally restores the cursor even if logging inside the inner catch
    		   // throws.
    		   this.Cursor = Cursors.WaitCursor;
    		   try 
    		   		{
    		   		try
    		   			{
    		   		logger = new StringBuilder();
    		   		   // remove old uninstall file
    		   		   if(File.Exists(Path.Combine(Environment.CurrentDirectory, "uninstall.bat")))
    		   		   		{
	    		   			File.Delete(Path.Combine(Environment.CurrentDirectory, "uninstall.bat"));
	    		   			}
    		   		// create a batch file to do the clean up.
    		   		TextWriter tw = new StreamWriter(Path.Combine(Environment.CurrentDirectory, "uninstall.bat"));
    		   		   // uninstall MPMM
    		   		   tw.WriteLine("msiexec.exe /qn /x {B678CB21-1BCA-4536-BD92-D6CE6438DC7E}");
    		   		   tw.WriteLine("msiexec.exe /qn /x {529CFCE1-6B1B-4871-83D4-D569A0B3DF04}");
    		   		   // remove standard
    		   		   tw.WriteLine("msiexec.exe /qn /x {B0147B20-44CB-4aac-BB36-20D892DABB88}");
    		   		   // remove educational
    		   		   tw.WriteLine("msiexec.exe /qn /x {a4d9049c-ecee-4dd5-8b71-84f76dcc2949}");
    		   		  
    		   		   // This variable is only set on 64-bit Windows, so on 32-bit systems this
    		   		   // block is skipped and only the ProgramFiles paths are written.
    		   		   if(!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramFiles(x86)")))
    		   		   		{
	    		   			// Each path is quoted because the folder names contain spaces; if an
	    		   			// Uninstall.exe is not present, that batch line fails and cmd moves on
	    		   			// to the next one.
	    		   			tw.WriteLine("\"" + Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"), "MPMM Educational"),  "Uninstall.exe") + "\"");
	    		   			tw.WriteLine("\"" + Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"), "MPMM Standard"),  "Uninstall.exe") + "\"");
	    		   			tw.WriteLine("\"" + Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"), "MPMM Professional"),  "Uninstall.exe") + "\"");
	    		   			tw.WriteLine("\"" + Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"), "MPMM Enterprise"),  "Uninstall.exe") + "\"");}
    		   			
    		   		   if(!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramFiles")))
    		   				{
	    		   			tw.WriteLine("\"" + Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "MPMM Educational"),  "Uninstall.exe") + "\"");
	    		   			tw.WriteLine("\"" + Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "MPMM Standard"),  "Uninstall.exe") + "\"");
	    		   			tw.WriteLine("\"" + Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "MPMM Professional"),  "Uninstall.exe") + "\"");
	    		   			tw.WriteLine("\"" + Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "MPMM Enterprise"),  "Uninstall.exe") + "\"");
	    		   			}
						// The writer must be closed before the batch runs so its contents are
						// flushed to disk.
						tw.Close();
						
						Log("Starting clean up");
						Log();


						Log("Starting to uninstall MPMM...");
						// run the batch file
					   ProcessStartInfo info = new ProcessStartInfo(Path.Combine(Environment.CurrentDirectory, "uninstall.bat"));
					   // Runs from C:\ rather than the tool's folder; the batch file is still
					   // found by its full path.
					   info.WorkingDirectory = @"C:\";
					   info.CreateNoWindow = true;
					   info.WindowStyle = ProcessWindowStyle.Hidden;
					   // Shell execute lets the .bat start through its file association rather
					   // than being launched as an executable.
					   info.UseShellExecute = true;
					   Process p = new Process();
					   p.StartInfo = info;
					   p.Start();
					   // Blocks the UI thread, so the window does not repaint until every line of
					   // the batch has finished.
					   p.WaitForExit();
					   
					   Log();
					   Log("Starting to rename MPMM database...");
					   // rename application data folder
					   string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Application.CompanyName);
		    		   // The folder is LocalApplicationData joined with Application.CompanyName;
		    		   // if it does not exist, nothing is moved and the step still logs as done.
		    		   if(Directory.Exists(dataFolder))
		    		   		{
		    		 	    // Appending " SAVED " and a new GUID makes the target unique, so
		    		 	    // "Company" becomes "Company SAVED <guid>" and repeated runs never
		    		 	    // collide with an earlier saved copy.
		    		 	    Directory.Move(dataFolder, dataFolder + " SAVED " + Guid.NewGuid());
		    				}
					   Log();
					   Log("MPMM database renamed");    				
    		   			}
    		   		catch(Exception ex)
    		   			{
    		   			// Any failure skips the remaining steps; its message and stack trace go
    		   			// into the log instead of escaping, so the completion summary below still
    		   			// appears.
    		   			Log("An error occurred removeing MPMM");
    		   			Log(string.Format("Error {0}", ex.Message));
    		   			Log(string.Format("Error info {0}", ex.StackTrace));
    		   			}
    		   		}
    		   finally
    		   		{
    		   		  this.Cursor = Cursors.Default;
    		   		}
    		   Log();
		       Log("*** Process complete ***");
    		   // The output box is filled only here, after all steps, so nothing shows in it while
    		   // the batch runs.
    		   this.txtRes.Text = logger.ToString();
    		   MessageBox.Show(string.Format("{0}Process complete.{0}", Environment.NewLine), "Process complete");
    		   			
			 }
		}
}
