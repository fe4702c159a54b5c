/*
 * Runs during an installer-driven setup, using the framework's Installer base class. Install reads
 * the target folder and a checkbox value from the install context and saves both in the state
 * dictionary. It then copies them from that dictionary into an InstallUtils object and runs its
 * checks. An InstallException from those checks leaves Install and fails the install.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;
using InstallUtils;
   
namespace InstallUtils
{
	/// <summary>
	/// RunInstaller(true) lets installer tools find and run this class from the assembly.
	/// </summary>
	[ RunInstaller ( true ) ]
	public class InstallerMain : Installer
	{
        private System.ComponentModel.IContainer components;

		public InstallerMain ()
		{
            // Both handlers have empty bodies, so subscribing them has no effect on the install.
            Committed += new InstallEventHandler(InstallUtils_Committed);	
            AfterInstall += new InstallEventHandler(InstallUtils_AfterInstall);
            InitializeComponent ();
        }

        private void InstallUtils_AfterInstall(object sender, InstallEventArgs e)
        {
        }   

        private void InstallUtils_Committed(object sender, InstallEventArgs e)
        {
        }		
        
        /// <summary>
        /// MSI Installation 
        /// </summary>
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // The base install runs first, and the custom checks follow it.
            base.Install(stateSaver);            

            // Both parameters must be present, because a null here or at the checkbox ToString
            // below throws; Add also throws if either key is already saved.
            stateSaver.Add("targetDir",Context.Parameters["targetDir"].ToString());
            stateSaver.Add("checkbox1", Context.Parameters["checkbox1"]);

            InstallUtils _iu = new InstallUtils();
            _iu.targetDir = stateSaver["targetDir"].ToString();
            _iu.showTargetInstallFolder = stateSaver["checkbox1"].ToString();

            // Any InstallException from the checks propagates out of Install.
            _iu.init();

        }
        
        public override void Commit (System.Collections.IDictionary savedState)
        {
			base.Commit (savedState);		
		}	

	    //Clean up any resources being used.
	    protected override void Dispose( bool disposing )
	    {
		    if( disposing && components != null )
		    {
			    components.Dispose();
		    }
		    base.Dispose( disposing );
	    }

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ()
		{
            this.components = new System.ComponentModel.Container();
		}
		#endregion

	} // InstallerMain
}
