/*
 * Builds throwaway road condition workspaces on disk, opens them through the data manager and
 * checks what it reads, how condition grades combine and how a part's values travel through a
 * clipboard string. NewWorkspace writes config.xml and one XML file per section, Section assembles
 * the sections it takes, and Open loads the config before initializing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelnoNo.DesktopViewer.UI.Tools.RoadCondition;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>
    /// The road condition tool's workspace (config.xml and the Streets folder of section files),
    /// its condition grades and its copy and paste of a part's values.
    /// </summary>
    public class RoadConditionTests
    {
        /// <summary>
        /// Each section is saved as Streets/&lt;street name with spaces turned to
        /// underscores&gt;/&lt;section&gt;.xml, so "Main St" section "1" becomes
        /// Streets/Main_St/1.xml; with no sections the Streets folder is never created.
        /// </summary>
        private static string NewWorkspace(params StreetSection[] sections)
        {
            string strDir = Ui.NewFolder();
            new Configuration(true).Save(Path.Combine(strDir, "config.xml"));
            foreach (var section in sections)
            {
                string strStreet = Path.Combine(strDir, "Streets", section.StreetName.Replace(' ', '_'));
                Directory.CreateDirectory(strStreet);
                section.Save(Path.Combine(strStreet, section.Section + ".xml"));
            }
            return strDir;
        }

        private static StreetSection Section(string strStreet, string strSection, params StreetPart[] parts)
        {
            return new StreetSection { StreetName = strStreet, Section = strSection, StreetParts = new List<StreetPart>(parts) };
        }

        private static RoadConditionDataManager Open(string strDir)
        {
            var manager = new RoadConditionDataManager(null);
            manager.LoadConfiguration(Path.Combine(strDir, "config.xml"));
            manager.InitConfiguration();
            return manager;
        }

        [Fact]
        public void WorkspaceIsReadIntoStreetsSectionsAndParts()
        {
            var done = new StreetPart { Name = "a1", ShapeIndex = 0, Status = StreetPartWorkingStatus.DONE };
            var marked = new StreetPart { Name = "a2", ShapeIndex = 1, Status = StreetPartWorkingStatus.MARKED_extern };
            string strDir = NewWorkspace(Section("Main St", "1", done, marked), Section("Main St", "2", new StreetPart { Name = "b1", ShapeIndex = 2 }));

            var manager = Open(strDir);

            Assert.Equal(strDir, manager.Config.WorkingDirectory);
            // Streets are keyed by folder name, so the key has the underscore while StreetName
            // keeps the space; Count 2 is its two sections.
            var street = manager.Config._dicStreetSections["Main_St"];
            Assert.Equal(2, street.Count);
            Assert.Equal("Main St", street.StreetName);
            // Parts of every section share one dictionary; entry 1 is a2, the part given
            // ShapeIndex 1, and its grandparent is the street object itself.
            Assert.Equal(3, manager.Config._dicStreetParts.Count);
            var part = manager.Config._dicStreetParts[1];
            Assert.Equal("a2", part.Name);
            Assert.Same(street, part.Parent.Parent);
            Assert.Equal(StreetPartWorkingStatus.MARKED_extern, part.Status);
            // A part marked done without a condition grade is open again.
            Assert.Equal(StreetPartWorkingStatus.TODO, manager.Config._dicStreetParts[0].Status);
        }

        [Fact]
        public void TwoSectionsClaimingOneShapeOrAMissingStreetsFolderFail()
        {
            string strDir = NewWorkspace(Section("Main St", "1", new StreetPart { Name = "a1", ShapeIndex = 7 }), Section("Side St", "1", new StreetPart { Name = "b1", ShapeIndex = 7 }));
            Assert.Throws<ArgumentException>(() => Open(strDir));

            // This workspace has no Streets folder; xUnit's Assert.Throws<Exception> passes only
            // on exactly System.Exception, not a subclass.
            Assert.Throws<Exception>(() => Open(NewWorkspace()));
        }

        [Fact]
        public void ConditionIsTheWorstGradeOnceAllAreGivenAndMayNotImproveWithoutRenovation()
        {
            var condition = new Condition { ZWAUN = 1.2, ZWSPT = 2.0, ZWRIS = 3.1, ZWFLI = 1.0 };
            // ZWOBS is still unset, so the value stays -1 although four grades are given.
            Assert.Equal(-1, condition.ConditionValue);

            condition.ZWOBS = 2.5;
            // With all five grades set it is the largest: max(1.2, 2.0, 3.1, 1.0, 2.5) = 3.1.
            Assert.Equal(3.1, condition.ConditionValue);

            condition.OldConditionValue = "3.5";
            // Going from the old 3.5 to 3.1 is an improvement, which is inconsistent until the
            // part is marked renovated.
            Assert.False(condition.IsConsistent());
            condition.Renovated = true;
            Assert.True(condition.IsConsistent());
        }

        [Fact]
        public void CopiedValuesArePastedIntoOtherParts()
        {
            var source = new StreetPart { Name = "a1", Status = StreetPartWorkingStatus.DONE, UserComment = "checked" };
            source.Condition.ZWAUN = 2.5;
            source.Condition.ZWRIS_percent = 12;
            source.Condition.ZWOBS_Ausbrueche = true;
            var target = new StreetPart { Name = "a2" };
            var binding = new StreetPartBinding(1, target);

            // The text is made from the source's binding and pasted into the listed bindings; true
            // means it was applied.
            string strClipboard = StreetPartBinding.GetCopyClipBoardValues(new StreetPartBinding(0, source));
            Assert.True(StreetPartBinding.SetCopyClipBoardValues(strClipboard, new List<StreetPartBinding> { binding }));

            Assert.Equal(2.5, target.Condition.ZWAUN);
            Assert.Equal(12, target.Condition.ZWRIS_percent);
            Assert.True(target.Condition.ZWOBS_Ausbrueche);
            Assert.Equal(StreetPartWorkingStatus.DONE, target.Status);
            Assert.Equal("checked", target.UserComment);
            // Text naming an unknown value is refused with false.
            Assert.False(StreetPartBinding.SetCopyClipBoardValues("Unknown=1;Bad", new List<StreetPartBinding> { binding }));
        }
    }
}
