/*
 * Reads IIS information. GetVersion takes the installed version from the InetStp registry key.
 * GetWebsites lists sites and their bindings through a ServerManager that is created once in the
 * constructor. Neither method fails when IIS is absent: a missing key gives version 0.0, and if
 * ServerManager cannot be created or enumeration throws, the list comes back empty or holding the
 * sites read so far.
 */
using Microsoft.Web.Administration;
using Microsoft.Win32;
using IISCrypto.Common.Models;
using System;
using System.Collections.Generic;

namespace IISCrypto.Common
{
    public class IISManager
    {
        public const string HttpProtocol = "http";
        public const string HttpsProtocol = "https";

        private const string IISRegistryKey = @"Software\Microsoft\InetStp";
        private const string MajorVersionName = "MajorVersion";
        private const string MinorVersionName = "MinorVersion";

        private ServerManager serverManager;

        /// <summary>
        /// Any exception while creating ServerManager is swallowed and the field stays null, which
        /// GetWebsites checks for before enumerating.
        /// </summary>
        public IISManager()
        {
            try
            {
                serverManager = new ServerManager();
            }
            catch
            {

            }
        }

        public Version GetVersion()
        {
            int major = 0;
            int minor = 0;

            using (RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey(IISRegistryKey, false))
            {
                if (softwareKey == null)
                {
                    return new Version(major, minor);
                }

                // A missing value defaults to 0, so a key holding only MajorVersion 10 gives
                // version 10.0.
                major = (int)softwareKey.GetValue(MajorVersionName, 0);
                minor = (int)softwareKey.GetValue(MinorVersionName, 0);

                return new Version(major, minor);
            }
        }

        public IList<IISWebsiteModel> GetWebsites()
        {
            var websites = new List<IISWebsiteModel>();

            try
            {
                if (serverManager == null)
                {
                    return websites;
                }

                // Each site is copied into a model with its name and state, plus the host and
                // protocol of every binding.
                foreach (Site site in serverManager.Sites)
                {
                    var website = new IISWebsiteModel
                    {
                        Name = site.Name,
                        State = site.State
                    };

                    foreach (Binding binding in site.Bindings)
                    {
                        website.Bindings.Add(new IISBindingModel
                        {
                            Host = binding.Host,
                            Protocol = binding.Protocol
                        });
                    }

                    websites.Add(website);
                }
            }
            catch
            {

            }

            return websites;
        }        
    }
}
