using System;
using System.Linq;
using PosSmartDevices.Pages;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class LoginTests
    {
        [Fact]
        public void CashierWithNoShiftLogsInToTheShiftsPage()
        {
            using var backOffice = new BackOffice();
            var root = Journey.LoggedIn(backOffice);
            Assert.IsType<MenuPage>(root.Master);
            Assert.IsType<RegisterPage>(Host.Launcher.ShownPage());
        }
    }
}
