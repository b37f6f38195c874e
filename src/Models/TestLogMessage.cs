/*
 * Bindable log entry for display, holding message text, severity, an id and a selection flag. Each
 * setter goes through the base class SetProperty helper.
 */
using IDEA.MVVM;

namespace IDEA.TestExecutive.Core.Models
{
    public class TestLogMessage : BindableBase
    {
        #region Properties
        public String Message { 
            get => _msg; 
            set => this.SetProperty(ref _msg, value); 
        }                

        public Boolean IsSelected { 
            get => _isSelected; 
            set => this.SetProperty(ref _isSelected, value); 
        }

        public Int32 Severity { 
            get => _severity; 
            set => this.SetProperty(ref _severity, value); 
        }

        public Int32 Id { 
            get => _id;
            set => this.SetProperty(ref _id, value); 
        }      
        #endregion

        #region Components
        private String _msg;
        private Boolean _isSelected;
        private int _severity;        
        private Int32 _id;
        #endregion


        /// <summary>
        /// The defaults are written straight to the backing fields, bypassing the setters: Id -1,
        /// not selected, empty message, severity 0.
        /// </summary>
        public TestLogMessage()
        {
            this._id = -1;
            this._isSelected = false;
            this._msg = "";
            this._severity = 0;
        }
    }
}
