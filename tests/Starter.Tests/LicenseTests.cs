using Starter.Library.CO.General;
using Starter.Sales.Operations;
using Starter.Shared.License;
using System;
using System.Reflection;
using Xunit;

namespace Starter.Tests
{
    /// <summary>
    /// The licence check of FrmReport (NeedRestart) with no valid licence on this machine
    /// </summary>
    [Collection("database")]
    public class LicenseTests
    {
        /// <summary>
        /// CheckNeedRestart is private, so it is called through reflection. If the method is
        /// renamed, GetMethod returns null and Invoke throws.
        /// </summary>
        private static bool NeedRestart(string license)
        {
            // Each check starts from a reset database holding only the given licence.
            Database.Reset();
            InternalCO.InsertOrUpdate(InternalCO.EInternal.License, license);
            using (var form = new FrmReport())
            {
                typeof(FrmReport).GetMethod("CheckNeedRestart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                return form.NeedRestart;
            }
        }

        [Fact]
        public void EmptyLicenceIsRefused()
        {
            Assert.True(NeedRestart(string.Empty));
        }

        [Fact]
        public void LicenceOfAnotherMachineIsRefused()
        {
            // a licence made on another machine (machine code 0000000000000000)
            Assert.True(NeedRestart("MDAwMDAwMDAwMDAwMDAwMHxoYXNofDEyMzQ="));
        }

        [Fact]
        public void ClockBehindTheLastRemoteUpdateIsRefused()
        {
            Database.Reset();
            // A last remote sync two days ahead of the clock must fail date validation.
            InternalCO.InsertOrUpdate(InternalCO.EInternal.LastRemoteSync, DateTime.Now.AddDays(2).ToString());
            Assert.False(DateControl.ValidateDate());
        }
    }
}
