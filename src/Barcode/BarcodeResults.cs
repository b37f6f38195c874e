/*
 * Lists the outcomes a barcode lookup or scan can report, from model and database lookups to
 * scanner state.
 */
namespace IDEA.TestExecutive.Core.Barcode;

public enum BarcodeResult
{
    ValidModel,
    InvalidModel,
    ModelDoesNotExist,
    ChangeModel,
    Reading,
    EmptyMatch,
    TableNotFound,
    KeyNotFound,
    IsKanban,
    TimedOut,
    NoScannersInCollection,
    ScannerNotConnected,
    Idle,
    Ok,
    NoError,
    Cancelled,
    ColumnNotFound,
    BarcodeEmpty,
    DbContextError
}
