/*
 * Printer contract with a settings-based Setup and a text Print that can use a thread.
 */
using IDEA.Settings.Models;

namespace IDEA.TestExecutive.Core.Interfaces;

public interface IPrinterProvider
{
    void Setup(PrinterSettings settings);

    void Print(string textToPrint, bool useThread);
}
