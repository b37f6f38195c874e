/*
 * Accept/reject contract tied to a nest number, with an Enabled switch, a nullable Result, and
 * Start, Accept, Reject and Reset calls.
 */
namespace IDEA.TestExecutive.Core.Interfaces
{
    public interface IAcceptRejectService
    {
        bool Enabled
        {
            get;
            set;
        }

        int Nest
        {
            get;
            set;
        }

        bool? Result
        {
            get;
            set;
        }

        void Accept();

        void Reject();

        void Reset();

        void Start(int nest);
    }
}
