/*
 * Checks a remote update metadata XML for a newer release of an application and reports the result
 * on the console. Update runs its steps in a fixed order: network check, XML reachability, parsing
 * the application's entry, then comparing it with the assembly's file version. When a newer
 * version exists, the download page opens in the default browser and the details are printed. A
 * mandatory update then ends the process. Any exception raised along the way stops the run and
 * only its message is printed, so the caller never sees it.
 */
using System;
using Galdalor.ToolUpdater.Utility;
using Galdalor.ToolUpdater.Interface;

namespace Galdalor.ToolUpdater
{
    public class Updater
    {
        /// <summary>
        /// Created anew by each Update call, before any step that prints update messages uses it.
        /// </summary>
        private UserAcceptance userAcceptance=null;
        private ConsoleHandable consoleHandler=new ConsoleHandler();
        public void Update(Updatable application)
        {
            userAcceptance = new UserAcceptance(consoleHandler);
            // Each check throws ApplicationException when it fails, so later steps run only after
            // earlier ones pass.
            try
            {
                CheckInternetConnectionAvailability();
                CheckForAvailabilityOfUpdateMetadataXml(application);
                Console.WriteLine(String.Format("Checking for available {0} updates", application.ApplicationID));
                CheckForUpdatesFromUpdateMetaXml(application);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void CheckInternetConnectionAvailability()
        {
            if (!UpdaterXml.IsConnectedToInternet)
            {
                throw new ApplicationException("No internet connectivity available ... Can't check for update.");
            }
        }

        private void CheckForAvailabilityOfUpdateMetadataXml(Updatable application)
        {
            if(!UpdaterXml.IsXmlAvailable(application.ServerXmlUrl))
                {
                    throw new ApplicationException("The Update Metadata Xml is not available... Cannot continue with update");
                }
        }
        
        private void CheckForUpdatesFromUpdateMetaXml(Updatable application)
        {
            UpdaterXml updaterXml = UpdaterXml.ParseXml(application.ServerXmlUrl,application.ApplicationID);
            Version executingVersion = GetCurrentApplicationVersion(application);
            NotifyUserForAvailableUpdates(updaterXml,executingVersion);

        }

        private static Version GetCurrentApplicationVersion(Updatable application)
        {
            // Reads AssemblyFileVersionAttribute. If the assembly lacks it, the cast yields null
            // and reading Version throws, which Update prints as a message.
            var applicationVersion = 
                ((System.Reflection.AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(application.ApplicationAssembly, typeof(System.Reflection.AssemblyFileVersionAttribute))).Version;
            Version executingVersion = new Version(applicationVersion);
            return executingVersion;
        }

        private void NotifyUserForAvailableUpdates(UpdaterXml updaterXml, Version executingVersion)
        {
            if(IsUpdateAvailable(updaterXml,executingVersion)) 
            {            
                HandleAvailableUpdate(updaterXml, executingVersion);
            }
            else
            {
                Console.WriteLine("No updates available");
            }
        }

        private void HandleAvailableUpdate(UpdaterXml updaterXml, Version executingVersion)
        {
            // The browser opens before the details are printed, so the user gets the download page
            // even on a mandatory update that exits right after.
            OpenDownloadUrlInUserDefaultBrowser(updaterXml);
            ShowUserUpdateDetails(updaterXml, executingVersion);
            CheckUpdateTypeAndHandleActAccordingly(updaterXml, executingVersion);
        }

        private bool IsUpdateAvailable(UpdaterXml updaterXml, Version executingVersion)
        {
            return updaterXml.IsNewer(executingVersion);
        }
        private static void OpenDownloadUrlInUserDefaultBrowser(UpdaterXml updaterXml)
        {
            UrlRedirector.RedirectToUrl(updaterXml.LatestVersionDownloadLocation.AbsoluteUri);
        }
        private void ShowUserUpdateDetails(UpdaterXml updaterXml, Version executingVersion)
        {
            userAcceptance.ShowUpdateMessage(executingVersion, updaterXml.LatestVersion, updaterXml.ChangesDescription);
        }
        private void CheckUpdateTypeAndHandleActAccordingly(UpdaterXml updaterXml, Version executingVersion)
        {
            if (IsUpdateMandatory(updaterXml, executingVersion))
            {
                HandleMandatoryUpdates();
            }
            else
            {
                HandleNormalUpdates();
            }
        }

        private bool IsUpdateMandatory(UpdaterXml updaterXml, Version executingVersion)
        {
            return updaterXml.IsMandatory(executingVersion);
        }
        private void HandleMandatoryUpdates()
        {
            userAcceptance.ShowMandatoryUpdateMessage();
            // Ends the whole host process with exit code 0 after the message, so nothing after
            // Update runs in the calling program.
            ExitTheApplication();
        }

        private void ExitTheApplication()
        {
            Environment.Exit(0);
        }

        private void HandleNormalUpdates()
        {
            userAcceptance.ShowNormalUpdateMessage();

        }
    }
}
