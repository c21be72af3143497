/*
 * Checks that InstallHelper.CreateUserCode writes a new code to a file under the common
 * application data folder each time it is called. It also checks that FrameworkConfig reads its
 * settings from a .Config file next to its assembly, and that a missing key or a missing file
 * turns into a BusinessException. The "FrameworkConfig file" collection keeps these tests from
 * running at the same time as other tests that change that file.
 */
using System;
using System.IO;
using Viper;
using Xunit;

namespace Viper.Tests
{
    public class InstallHelperTests
    {
        [Fact]
        public void CreateUserCodeWritesANewCodeEachTime()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Viper", "UserCode.dat");
            InstallHelper.CreateUserCode();
            string first = File.ReadAllText(path);
            InstallHelper.CreateUserCode();
            string second = File.ReadAllText(path);

            // 39 characters are "aca" followed by a 36-character Guid in its hyphenated form,
            // which Guid.Parse must accept.
            Assert.Equal(39, first.Length);
            Assert.StartsWith("aca", first);
            Guid.Parse(first.Substring(3));
            Assert.NotEqual(first, second);
        }
    }

    [Collection("FrameworkConfig file")]
    public class FrameworkConfigTests
    {
        /// <summary>
        /// The config file is the assembly's own path with ".Config" added.
        /// </summary>
        static readonly string ConfigPath = new Uri(typeof(FrameworkConfig).Assembly.CodeBase).LocalPath + ".Config";

        [Fact]
        public void ReadsTheShippedSettings()
        {
            Assert.Contains("127.0.0.1", FrameworkConfig._DefaultConStr);
            Assert.Equal("90", FrameworkConfig._DefaultCommandTimeout);
            Assert.Equal("developers@localhost", FrameworkConfig._DeveloperEmail);
            Assert.Equal("127.0.0.1", FrameworkConfig._SMTPServer);
        }

        [Fact]
        public void MissingFileOrKeyIsABusinessException()
        {
            // The shipped contents are kept and written back in finally, so later tests find the
            // file unchanged.
            string shipped = File.ReadAllText(ConfigPath);
            try
            {
                File.WriteAllText(ConfigPath, shipped.Replace("SMTPServer", "OtherKey"));
                BusinessException noKey = Assert.Throws<BusinessException>(() => FrameworkConfig._SMTPServer);
                Assert.Equal("Unable to retrieve settings for 'SMTPServer'", noKey.Message);

                File.Delete(ConfigPath);
                // With no file, the outer exception wraps a BusinessException that carries the
                // message.
                BusinessException noFile = Assert.Throws<BusinessException>(() => FrameworkConfig._DefaultConStr);
                Assert.IsType<BusinessException>(noFile.InnerException);
                Assert.Equal("Application settings file is unavailable.", noFile.InnerException.Message);
            }
            finally
            {
                File.WriteAllText(ConfigPath, shipped);
            }
        }
    }
}
