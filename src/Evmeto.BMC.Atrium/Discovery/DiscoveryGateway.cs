/*
 * Routes design-time and finalize-time requests, by activity name, to one of four designer or
 * finalizer classes, each built around a new AtriumService made from the request's connection
 * properties. Both entry points build the service first, so a missing connection property is
 * reported before an unsupported activity name. The chosen handler then does all the remaining
 * work on the same context.
 */
using System;
using System.Collections.Generic;
using Evmeto.BMC.Atrium.Domain;
using Evmeto.BMC.Atrium.Exceptions;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.BMC.Atrium.Discovery
{
    public class DiscoveryGateway : IDiscoveryGateway
    {
        public void DesignActivity(IDesignContext context)
        {
            // A fresh service per request means connection properties are re-read every time;
            // nothing is shared between calls.
            var atriumService = CreateAtriumService(context.Properties);

            IActivityDesigner designer;
            // The string switch matches names exactly and case-sensitively, so
            // "new-atriuminstance" falls to the default case.
            switch (context.ActivityName)
            {
                case "New-AtriumInstance":
                    designer = new NewInstanceDesigner(atriumService);
                    break;

                case "Set-AtriumInstance":
                    designer = new SetInstanceDesigner(atriumService);
                    break;

                case "Get-AtriumInstance":
                    designer = new GetInstanceDesigner(atriumService);
                    break;

                case "Remove-AtriumInstance":
                    designer = new RemoveInstanceDesigner(atriumService);
                    break;

                default:
                    throw new InvalidOperationException($"The activity {context.ActivityName} is not supported.");
            }

            designer.DesignActivity(context);
        }

        /// <summary>
        /// Mirrors DesignActivity with the same four names, so each supported activity has both a
        /// designer and a finalizer.
        /// </summary>
        public void FinalizeActivity(IFinalizeContext context)
        {
            var atriumService = CreateAtriumService(context.Properties);

            IActivityFinalizer finalizer;
            switch (context.ActivityName)
            {
                case "New-AtriumInstance":
                    finalizer = new NewInstanceFinalizer(atriumService);
                    break;

                case "Set-AtriumInstance":
                    finalizer = new SetInstanceFinalizer(atriumService);
                    break;

                case "Get-AtriumInstance":
                    finalizer = new GetInstanceFinalizer(atriumService);
                    break;

                case "Remove-AtriumInstance":
                    finalizer = new RemoveInstanceFinalizer(atriumService);
                    break;

                default:
                    throw new InvalidOperationException($"The activity {context.ActivityName} is not supported.");
            }

            finalizer.FinalizeActivity(context);
        }

        /// <summary>
        /// AtriumServer, UserName and Password are required and throw a DiscoveryException when
        /// absent; an empty string passes these checks because only null is rejected.
        /// </summary>
        private IAtriumService CreateAtriumService(IDictionary<string, string> data)
        {
            string server;
            data.TryGetValue("AtriumServer", out server);
            if (server == null)
            {
                throw ExceptionFactory.MissingDiscoveryParameter("AtriumServer");
            }

            string userName;
            data.TryGetValue("UserName", out userName);
            if (userName == null)
            {
                throw ExceptionFactory.MissingDiscoveryParameter("UserName");
            }

            string password;
            data.TryGetValue("Password", out password);
            if (password == null)
            {
                throw ExceptionFactory.MissingDiscoveryParameter("Password");
            }

            // Authentication is optional and may stay null; the service later sends a null value
            // as an empty quoted argument.
            string authentication;
            data.TryGetValue("Authentication", out authentication);

            return new AtriumService
            {
                AtriumServer = server,
                UserName = userName,
                Password = password,
                Authentication = authentication
            };
        }
    }
}
