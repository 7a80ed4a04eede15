/*
 * Base view model that feeds WPF's IDataErrorInfo from DataAnnotations attributes. The indexer
 * validates one property by name and records or clears its error in dataErrors, and IsValidated
 * reports whether any error is recorded. StopValidate and StartValidate switch whether errors are
 * returned to the binding, while errors are still recorded when stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight;

namespace BelbeRio.ViewModel
{
    public class ValidateModelBase : ViewModelBase, IDataErrorInfo
    {
        public Dictionary<string, string> dataErrors = new Dictionary<string, string>();

        public bool IsValidated => !dataErrors.Any();

        /// <summary>
        /// Clears the recorded errors and hides them; the next indexer call for each property
        /// records again any that still fail.
        /// </summary>
        public void StopValidate()
        {
            needValidate = false;
            dataErrors.Clear();
            RaisePropertyChanged(nameof(IsValidated));
        }

        public void StartValidate()
        {
            needValidate = true;
        }

        private bool needValidate = true;
        /// <summary>
        /// Reads the property by reflection and validates only that member, joining several
        /// messages one per line. An existing entry in dataErrors is not replaced by a newer
        /// message, because AddError only adds missing keys.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                ValidationContext context = new ValidationContext(this, null, null) { MemberName = columnName };
                List<ValidationResult> results = new List<ValidationResult>();
                object propertyVlaue = GetType().GetProperty(columnName).GetValue(this, null);
                Validator.TryValidateProperty(propertyVlaue, context, results);
                if (results.Count > 0)
                {
                    string errInfo = string.Join(Environment.NewLine, results.Select(r => r.ErrorMessage).ToArray());
                    AddError(dataErrors, columnName, errInfo);
                    if (needValidate)
                    {
                        return errInfo;
                    }
                    else
                    {
                        return null;
                    }

                }
                RemoveError(dataErrors, columnName);
                return null;
            }
        }

        private void RemoveError(Dictionary<string, string> dataErrors, string columnName)
        {
            if (dataErrors.Remove(columnName))
                RaisePropertyChanged(nameof(IsValidated));
        }

        private void AddError(Dictionary<string, string> dataErrors, string columnName, string errorInfo)
        {
            if (!dataErrors.ContainsKey(columnName))
            {
                dataErrors.Add(columnName, errorInfo);
                RaisePropertyChanged(nameof(IsValidated));
            }
        }

        public string Error { get; set; }
    }

}
