/*
 * Contract for the signed-in session (user name, access level, super-admin and manual-mode flags,
 * per-zone access settings keyed by string). It also covers creating, deleting, listing and
 * updating users, logging out, and checking that the main users exist.
 */
using IDEA.CommonModels;
using IDEA.CommonModels.Interfaces;
using IDEA.Settings.Models;

namespace IDEA.TestExecutive.Core.Interfaces
{
    public interface IAuthenticationService
    {
        bool SignedIn { get; set; }
        string UserName { get; set; }
        WorkerUserLevel AccessLevel { get; set; }

        bool IsSuperAdmin { get; set; }

        bool ManualModeAccess { get; set; }

        string LoginPlaceholder { get; set; }

        Dictionary<string, AccessZoneSettings> AccessZoneSettings { get; set; }

        void CreateUser(ITEUser newUser);
        void DeleteUser(int userId);
        List<ITEUser> GetUsers();

        void SetNewUserData(ITEUser newUserData);
        void LogOut();
        void VerifyMainUsersExists();
    }
}
