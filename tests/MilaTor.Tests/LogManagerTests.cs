/*
 * Checks that LogManager appends lines to one file per log name and day, stamped with the time
 * unless WriteLogTime is off, and that the scale writes a line while its log is on.
 */
using System;
using System.IO;
using System.Linq;
using Ixnenor.NORMELOR.MilaTor;
using POS.Devices;
using Xunit;

namespace MilaTor.Tests
{
    public class LogManagerTests
    {
        static string LastLine(string name)
        {
            LogManager logManager = LogManager.GetInstance();
            // The file path is the log path, the name, the date as yyMMdd and the extension; Last
            // reads the newest line.
            return File.ReadAllLines(logManager.LogPath + name + DateTime.Now.ToString("yyMMdd") + "." + logManager.LogFileExtName).Last();
        }

        [Fact]
        public void WritesTimeStampedLinesToOneFileANameAndADay()
        {
            LogManager.GetInstance().WriteLog("Trial", "first");
            LogManager.GetInstance().WriteLog("Trial", "second");
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d: second$", LastLine("Trial"));
            LogManager.GetInstance().WriteLogTime = false;
            LogManager.GetInstance().WriteLog("Trial", "third");
            // The logger comes from GetInstance, so the stamp is switched back on for later tests.
            LogManager.GetInstance().WriteLogTime = true;
            Assert.Equal("third", LastLine("Trial"));

            OPOSScaleClass.Platter = 0;
            BizOposScale scale = new BizOposScale();
            scale.Initialize();
            scale.SetLog(true);
            scale.SetPrice(1.99);
            scale.SetLog(false);
            Assert.EndsWith(": Set Price: 0", LastLine("Scale"));
        }
    }
}
