/*
 * Shows and hides one loading dialog through Acr.UserDialogs, keeping the latest dialog in a field
 * so that HideProgressBar can close it.
 */
using System;
using Acr.UserDialogs;
using PosSmartDevices.Interfaces;

namespace PosSmartDevices.Utilities
{
    internal class ProgressBarManger : IProgressBarManager
    {
        private IProgressDialog _progressDialog;

        public void ShowProgressBar(string message)
        {
            try
            {
                // Exceptions from creating the dialog are swallowed, leaving the previous dialog,
                // if any, in the field.
                _progressDialog = UserDialogs.Instance.Loading(message, null, null, true, null);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public void HideProgressBar()
        {
            // Does nothing when no dialog has ever been shown.
            if (_progressDialog == null) return;
            _progressDialog.Hide();

            _progressDialog.Dispose();
        }
    }
}
