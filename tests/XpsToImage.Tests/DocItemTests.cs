/*
 * Checks that a new DocItem takes its FileName from the last part of its path and starts as
 * Waiting, and that setting Status raises PropertyChanged for StatusString and gives each status
 * its text.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace XpsToImage.Tests
{
    public class DocItemTests
    {
        [Fact]
        public void NewItemWaitsAndStatusChangeShowsItsText()
        {
            DocItem item = new DocItem(Path.Combine("in", "Backup", "report.xps"));
            Assert.Equal("report.xps", item.FileName);
            Assert.Equal("Waiting", item.StatusString);

            // Collects each raised property name so the test can check that StatusString was
            // announced.
            List<string> raised = new List<string>();
            item.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            item.Status = DocStatus.InProcess;
            Assert.Contains("StatusString", raised);
            Assert.Equal("In process", item.StatusString);

            item.Status = DocStatus.Completed;
            Assert.Equal("Completed", item.StatusString);
            item.Status = DocStatus.Error;
            Assert.Equal("Error", item.StatusString);
            // Stopped shows the same Waiting text as a new item.
            item.Status = DocStatus.Stopped;
            Assert.Equal("Waiting", item.StatusString);
        }
    }
}
