/*
 * Brings Windows services to a requested state by name and blocks until they reach it, logging
 * each check through UpgradeDb.log, which must already exist. The list overloads call the
 * single-service version for each entry in order, so an exception on one service stops the rest.
 * Start and stop waits allow 90 seconds.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;

namespace upgrade_db
{
    public static class ServiceUtils_Interne
    {
        public static void StartService(List<ServiceInfos> repServices)
        {
            foreach (ServiceInfos service in repServices)
            {
                StartService(service.ServiceName);
            }
        }
        public static void StartService(string Service)
        {
            UpgradeDb.log.Log("Contrôle Start " + Service);
            ServiceController SC = new ServiceController(Service);

            if (SC.Status == ServiceControllerStatus.Running)
            {
                UpgradeDb.log.Log("Service " + Service + " déjà en fonction");
                return;//Déjà démarré pas besoin de plus
            }
            // A service already in StartPending is only waited on, not started a second time.
            if (SC.Status != ServiceControllerStatus.StartPending)
            {
                UpgradeDb.log.Log("Service " + Service + " start");
                SC.Start();
            }
            // WaitForStatus throws a TimeoutException if Running isn't reached within 1 min 30 s,
            // and it propagates to the caller.
            SC.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 1, 30));

        }

        public static void StopService(List<ServiceInfos> repServices)
        {
            foreach (ServiceInfos service in repServices)
            {
                StopService(service.ServiceName);
            }
        }
        public static void StopService(string Service)
        {
            UpgradeDb.log.Log("Contrôle Stop " + Service);
            ServiceController SC = new ServiceController(Service);
            if (SC.Status == ServiceControllerStatus.Stopped)
            {
                UpgradeDb.log.Log("Service " + Service + " déjà à l'arrêt");
                return;//Déjà arrêté pas besoin de plus
            }
            if (SC.Status != ServiceControllerStatus.StopPending)
            {
                UpgradeDb.log.Log("Arrête du " + Service);
                SC.Stop();
            }
            SC.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 1, 30));
            // One extra second passes after Stopped is reported, before the caller goes on.
            Thread.Sleep(1000);

        }

        /// <summary>
        /// Only waits, up to 30 minutes, for a stop begun elsewhere; it sends no stop command.
        /// </summary>
        public static void WaitStop(string Service)
        {
            ServiceController SC = new ServiceController(Service);
            SC.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 30, 0));
        }

    }
}
