/*
 * User interface dialogs behind one contract: yes/no questions, notifications, progress and named
 * dialogs, file and folder pickers, and an inputs/outputs view. The open-file methods return plain
 * strings, but the save-file and directory pickers return nullable strings, so their callers must
 * handle null.
 */
using System.Collections.Generic;

namespace IDEA.TestExecutive.Core.Interfaces
{
    public interface ITestExecDialogService
    {
        bool AskUser(string title, string message);
      
        bool NotifyUser(string title, string message);
        bool NotifyUser2(string title, string message);

        void RaiseProgressDialog(string title, string message, int progress, bool isIndeterminate, bool modal = false);
        void RaiseDialog(string DialogName, string title, string message);

        List<string> OpenMultipleFilePathDialog();

        string OpenFilePathDialog();
        string OpenFilePathDialog(string title, string extension);
        string OpenFilePathDialog(string title, string fileType, IEnumerable<string> extensions);

        string? SetDirectoryPathDialog(string default_name);

        string? SetFilePathDialog(string default_name);
        string? SetFilePathDialog(string default_name, string extension);

        void ShowInputsOutputs();
    }
}
