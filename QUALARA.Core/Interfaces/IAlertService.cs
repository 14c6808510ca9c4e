/*
 * Declares the alert contract. It exposes the alert types and the currently active alerts, raises
 * and lowers alerts by id, reacts to two hardware buttons, and synchronizes state while recording
 * when that last happened.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QUALARA.Core.Models;
using QUALARA.Core.Models.DTO;

namespace QUALARA.Core.Interfaces
{
    public interface IAlertService
    {
        IEnumerable<AlertType> Alerts { get; }
        IEnumerable<ActiveAlert> ActiveAlerts { get; }
        Task Initialize(bool force);
        /// <summary>
        /// Callers that omit hardwareButton pass 0.
        /// </summary>
        Task<bool> RaiseAlert(int alertId, int hardwareButton = 0);
        Task LowerAlert(int alertId);
        Task<bool> Button1Pressed();
        Task<bool> Button2Pressed();
        bool IsMain(AlertType alert);
        bool UserCanLowerAlert(ActiveAlert alert, int permissionLevel);
        Task Synchronize();
        DateTime? LastSynchronization { get; }
    }
}
