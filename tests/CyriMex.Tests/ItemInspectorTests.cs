/*
 * Checks the item inspector's export-and-upload button against the fixture's test service. Each
 * test signs in through the fixture and calls Inspect, which selects a new GameObject carrying a
 * TsoItemDescriptor and returns the inspector's element tree. It then clicks the button, which
 * also waits for the editor to go idle, and compares the descriptor's fields, the service's
 * recorded items and which panel is shown.
 */
using System.Globalization;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Components;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using VCI;
using Xunit;
using static CyriMex.Tests.EditorFixture;

namespace CyriMex.Tests
{
    public class ItemInspectorTests
    {
        static (TsoItemDescriptor descriptor, VisualElement root) Inspect(VciItemType itemType, string title = "Cube")
        {
            return EditorHost.Invoke(() =>
            {
                var gameObject = new GameObject("Item");
                var descriptor = gameObject.AddComponent<TsoItemDescriptor>();
                descriptor.VciItemType = itemType;
                // No VCIObject is added here, so this relies on adding the descriptor to bring one
                // along; otherwise the next line throws.
                var vciObject = gameObject.GetComponent<VCIObject>();
                vciObject.Meta.title = title;
                vciObject.Meta.version = "2.1";
                Selection.activeGameObject = gameObject;
                // Single fails the test unless exactly one inspector is open.
                return (descriptor, Selection.inspectors.Single().root);
            });
        }

        [Fact]
        public void ExportAndUploadRecordsTheNewItem()
        {
            SignIn();
            var (descriptor, root) = Inspect(VciItemType.Prop);
            var timeZone = Environment.GetEnvironmentVariable("TZ");
            // Tokyo is nine hours off UTC, so a timestamp written in local time without its offset
            // would land hours outside the one-minute range checked below.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            // TimeZoneInfo caches the local zone, so without clearing it the new TZ would not be
            // read.
            TimeZoneInfo.ClearCachedData();
            try
            {
                Click(root, "export_upload_button");
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", timeZone);
                TimeZoneInfo.ClearCachedData();
            }

            var item = Service.Items.Single(i => i.Id == descriptor.ItemId);
            Assert.Equal(TsoEnvironment.Prod, descriptor.TsoEnvironment);
            Assert.Equal("2.1", descriptor.VciObjectVersion);
            Assert.False(string.IsNullOrEmpty(descriptor.UniVciVersion));
            var recorded = DateTime.Parse(descriptor.LastUpdatedAt, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            Assert.InRange((DateTime.UtcNow - recorded).TotalMinutes, -1, 1);
            Assert.True(IsShown(root.Q<VisualElement>("uploaded")));
            Assert.Equal(item.Id, root.Q<TextElement>("item_id_text").text);
        }

        [Fact]
        public void SecondUploadUpdatesTheSameItemWithTheItemTypeOfTheDescriptor()
        {
            SignIn();
            var (descriptor, root) = Inspect(VciItemType.Prop);
            Click(root, "export_upload_button");
            var id = descriptor.ItemId;
            // An unchanged count after the second click shows that the item was updated rather
            // than created again.
            var count = Service.Items.Count;
            var propType = Service.Items.Single(i => i.Id == id).Type;

            descriptor.VciItemType = VciItemType.Environment;
            Click(root, "export_upload_button");

            Assert.Equal(id, descriptor.ItemId);
            Assert.Equal(count, Service.Items.Count);
            // The first upload sent Prop as ITEM_TYPE_B; the second must send Environment as
            // ITEM_TYPE_A, read from the descriptor at the time of the click.
            Assert.Equal("ITEM_TYPE_B", propType);
            Assert.Equal("ITEM_TYPE_A", Service.Items.Single(i => i.Id == id).Type);
        }

        [Fact]
        public void RefusedUploadLeavesTheDescriptorAsItWas()
        {
            SignIn("token-the-service-never-issued");
            var (refused, refusedRoot) = Inspect(VciItemType.Prop);
            Click(refusedRoot, "export_upload_button");
            SignIn();
            var (invalid, invalidRoot) = Inspect(VciItemType.Prop, title: "");
            Click(invalidRoot, "export_upload_button");

            foreach (var (descriptor, root) in new[] { (refused, refusedRoot), (invalid, invalidRoot) })
            {
                Assert.Null(descriptor.ItemId);
                Assert.Null(descriptor.LastUpdatedAt);
                Assert.Null(descriptor.VciObjectVersion);
                Assert.True(IsShown(root.Q<VisualElement>("un-uploaded")));
            }
        }
    }
}
