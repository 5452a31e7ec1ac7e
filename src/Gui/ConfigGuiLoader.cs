using System;
using System.Windows.Forms;

namespace RalraLin.BackupAgent.Gui
{
    /// <summary>
    /// Runs the splash form on its own thread with its own message loop while the configuration GUI
    /// initialises on the calling thread.
    /// </summary>
    class ConfigGuiLoader
    {
        private RalraLinSplashScreen splash;

        public void loadAgentConfig()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            System.Threading.Thread splashThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.splashStart));
            splashThread.Start();

            // Polls every 500 ms until splashStart has assigned the form.
            while (this.splash == null)
            {
                System.Threading.Thread.Sleep(500);
            }

            this.splash.setStatusMessage("Loading...");
            RalraLinAgentConfigGUI agentConfigGUI = new RalraLinAgentConfigGUI();
            

            //load the application configuration
            try
            {
                agentConfigGUI.initializeGUI(this.splash);
            }
            catch (Exception e)
            {
                this.splash.setStatusMessage("Closing application");

                MessageBox.Show(this.splash, e.Message, "Initialization failed", MessageBoxButtons.OK, MessageBoxIcon.Error);

                this.closeSplash();

                //close the agent gui
                Application.Exit();
                return;
            }
            this.splash.setStatusMessage("Load complete.");
            
            //if the uptime (time splash screen has been running for is less than its 
            //required minimum display time wait for a few more ticks before ending it)
            if (this.splash.getUpTime() < RalraLinSplashScreen.MIN_SPLASH_TIME)
            {
                int waitTime = RalraLinSplashScreen.MIN_SPLASH_TIME - this.splash.getUpTime();
                System.Threading.Thread.Sleep(waitTime);
            }
            this.closeSplash();

            //make sure thsathread has been finished before attempting to use it again
            splashThread.Join();

            agentConfigGUI.Show();

            // Setting TopMost on and then off brings the window to the front without keeping it
            // above other windows.
            agentConfigGUI.TopMost = true;
            agentConfigGUI.TopMost = false;

            agentConfigGUI.Select();

            Application.Run(agentConfigGUI);
        }

        private void closeSplash()
        {
            //dont' know why i get an exception here ... but if i call the invoke
            //then the dispose method it seems to work ok

            if (this.splash != null)
            {
                // endSplash must run on the splash thread, so it is invoked there, and Invoke
                // waits until it finishes.
                this.splash.Invoke(new EventHandler(this.splash.endSplash));

                this.splash.Dispose();
                this.splash = null;

            }

        }

       
        private void splashStart()
        {
            this.splash = new RalraLinSplashScreen();
            // Application.Run returns once endSplash closes the form, which ends this thread.
            Application.Run(this.splash);
        }

    }
}
