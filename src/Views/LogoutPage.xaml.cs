/*
 * Logs the user out as soon as the logout page appears, reporting any exception to analytics
 * instead of rethrowing it, since an async void override has no caller to catch it.
 */
using System;
using System.Collections.Generic;
using TelteRex.Analytic;
using TelteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogoutPage
    {
        private LogoutViewModel _viewModel;

        public LogoutPage() {
            InitializeComponent();
            BindingContext = _viewModel = new LogoutViewModel();
        }

        protected override async void OnAppearing() {
            try {
                // Not awaited, so LogOut can start before any asynchronous work started here has
                // finished.
                _viewModel.OnAppearing();
                await _viewModel.LogOut();
            }
            catch (Exception e) {
                var methodInfo = System.Reflection.MethodBase.GetCurrentMethod();

                Dictionary<string, string> properties = new Dictionary<string, string> {
                    {
                        methodInfo.ReflectedType.Name + ":" + methodInfo.Name,
                        e.ToString()
                    }
                };

                AppCenterAnalyze.AnalyzeError(e, properties);
            }
        }
    }
}
