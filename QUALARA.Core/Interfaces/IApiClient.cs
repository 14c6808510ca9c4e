/*
 * Declares the server API that the app uses for users, the company, alert types, raising, listing
 * and lowering alerts, alert chat messages and file uploads, push registration and location tags.
 * Every call except SetToken and CheckTokenValidity returns its result wrapped in a
 * ServiceResponse.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using QUALARA.Core.Models;
using QUALARA.Core.Models.DTO;

namespace QUALARA.Core.Interfaces
{
    public interface IApiClient
    {
        Task<ServiceResponse<List<AlertType>>> GetAlerts(int userId);
        Task<ServiceResponse<User>> GetCurrentUser();
        Task<ServiceResponse<User>> GetUser(int id);
        Task<ServiceResponse<User>> UpdateUser(User user);
        Task<ServiceResponse<Company>> GetCompany(int companyId);
        Task<ServiceResponse<Alert>> RaiseAlert(RaiseAlertRequest alert);
        Task<ServiceResponse<List<Alert>>> GetActiveAlerts();
        Task<ServiceResponse<Alert>> GetActiveAlert(int id);
        Task<ServiceResponse<AlertLoweredResponse>> LowerAlert(int alertId);
        Task<ServiceResponse<bool>> SendChatMessage(int alertId, string message);
        /// <summary>
        /// The file arrives as a Stream, and its name is passed separately.
        /// </summary>
        Task<ServiceResponse<bool>> SendChatFile(int alertId, Stream file, string fileName);
        Task<ServiceResponse<bool>> RegisterForPush(string token, string type);
        Task<ServiceResponse<bool>> UnregisterPush(string token);
        Task<ServiceResponse<LocationTags>> GetLocationTags();
        void SetToken(string token);
        bool CheckTokenValidity(string token);
    }
}
