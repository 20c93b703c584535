/*
 * Builds the inspector for a TsoItemDescriptor component from a UXML tree and stylesheet, then
 * switches between logged-out, uploaded and un-uploaded panels. Login state arrives through a
 * subscription to the login service, while the uploaded panel depends on the descriptor's stored
 * last-update time and item id. The export/upload button exports the item to VCI bytes, uploads
 * them with the current TSO data, records version fields on the descriptor and reports the outcome
 * in a dialog. The link and statistics buttons open the item's page and a statistics window for
 * the same descriptor. The subscription made while building the GUI is disposed when the editor is
 * disabled.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using VCI;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Components;
using CyriMex.Runtime.Modules.TSO;
using CyriMex.Runtime.Modules.TSO.Endpoints;
using CyriMex.Runtime.Modules.TSO.Services;

namespace CyriMex.Editor
{
	[CustomEditor(typeof(TsoItemDescriptor))]
	internal sealed class TsoItemDescriptorEditor : UnityEditor.Editor
	{
		/// <summary>
		/// Set from target in CreateInspectorGUI; every update and button handler reads and writes
		/// this same instance.
		/// </summary>
		private TsoItemDescriptor _itemDescriptor;

		private VisualElement _loggedOutElements;
		private VisualElement _uploadedElements; // Exported elements
		private VisualElement _unUploadedElements; // unExported elements
		private VisualElement _bodyElements; // LoggedInElement
		private EnumField _envField;
		private TextElement _lastUpdatedAtText;
		private TextElement _itemTypeText;
		private TextElement _envText;
		private TextElement _itemIdText;
		private TextElement _enabledSignedVciExportingText;
		private TextElement _vciObjectVersionText;
		private TextElement _uniVciVersionText;
		private Button _settingsButton;
		private Button _linkButton;
		private Button _showStatisticsButton;
		private Button _exportUploadButton;

		/// <summary>
		/// Keeps the login-status subscription so OnDisable can end it; without disposal the
		/// callback would keep touching elements of a closed inspector.
		/// </summary>
		private IDisposable _onChangedLoggedInStatusDisposable;

		public override VisualElement CreateInspectorGUI()
		{
			_itemDescriptor = target as TsoItemDescriptor;

			var root = new VisualElement();
			// The UXML must contain every named element queried below, since the later style and
			// text writes assume each query found its element.
			root.Add(ToolKitAssetLoader.Load<VisualTreeAsset>("TsoItemDescriptorEditor.uxml").CloneTree());
			
			root.styleSheets.Add(ToolKitAssetLoader.Load<StyleSheet>("TsoItemDescriptorEditor.uss"));

			_loggedOutElements = root.Q<VisualElement>("logged-out");
			_bodyElements = root.Q<VisualElement>("body");
			
			_uploadedElements = root.Q<VisualElement>("uploaded");
			_unUploadedElements = root.Q<VisualElement>("un-uploaded");

			_settingsButton = root.Q<Button>("show-settings");
			
			_settingsButton.clicked += static () => EditorWindow.GetWindow<CyriMexWindow>("Settings");
			
			// Starts fetching TSO data without awaiting it; the upload path awaits its own
			// GetAsync call, so nothing here depends on this finishing.
			ServiceLocator.Resolve<ITsoDataService>().GetAsync(CancellationToken.None).Forget();

			var service = ServiceLocator.Resolve<ITsoLoginService>();
			// Panel visibility for login is set only when the observable pushes a value; until
			// then both panels keep their UXML display settings.
			_onChangedLoggedInStatusDisposable =
				service.OnChangedLoggedInStatus.Subscribe(UpdateLoggedIn);

			// Update as soon as the item id changes
			var itemIdField = root.Q<PropertyField>("item_id");
			itemIdField.RegisterCallback<ChangeEvent<string>>(e =>
			{
				// An empty id shows the un-uploaded panel, as the next upload registers a new item.
				if (string.IsNullOrEmpty(e.newValue))
				{
					UpdateStatus();
					UpdateEnvFieldDisplayState();
					return;
				}

				UpdateStatus();
				UpdateEnvFieldDisplayState();
			});

			_envField = root.Q<EnumField>("env");
			_lastUpdatedAtText = root.Q<TextElement>("last_updated_at_text");
			_itemTypeText = root.Q<TextElement>("item_type_text");
			_itemIdText = root.Q<TextElement>("item_id_text");
			_envText = root.Q<TextElement>("env_text");
			_vciObjectVersionText = root.Q<TextElement>("vci_object_version_text");
			_uniVciVersionText = root.Q<TextElement>("univci_version_text");
			
			// The environment row stays hidden, and UpdateEnvFieldDisplayState likewise hides the
			// environment field on every refresh.
			root.Q<VisualElement>("env_item").style.display = DisplayStyle.None;

			// Export and Link button
			_linkButton = root.Q<Button>("link");
			_linkButton.clicked += Link;
			
			_exportUploadButton = root.Q<Button>("export_upload_button");
			_exportUploadButton.clicked += ExportUploadButtonOnClicked;
			
			// Div statistics
			_showStatisticsButton = root.Q<Button>("show_statistics_button");
			_showStatisticsButton.clicked += ShowStatisticsButtonOnClicked;

			// Initial refresh so the panels match the descriptor before any id change or upload
			// happens.
			UpdateStatus();
			UpdateEnvFieldDisplayState();

			return root;
		}

		private void OnDisable()
		{
			// Null-conditional because OnDisable can run without CreateInspectorGUI having built
			// the subscription.
			_onChangedLoggedInStatusDisposable?.Dispose();
		}

		private void UpdateLoggedIn(bool isLoggedIn)
		{
			if (isLoggedIn)
			{
				_loggedOutElements.style.display = DisplayStyle.None;
				_bodyElements.style.display = DisplayStyle.Flex;
			}
			else
			{
				_loggedOutElements.style.display = DisplayStyle.Flex;
				_bodyElements.style.display = DisplayStyle.None;
			}
		}

		private void UpdateStatus()
		{
			// Both values must be non-empty: an item with an id but no last-update time still
			// shows the un-uploaded panel.
			var isUploaded = !string.IsNullOrEmpty(_itemDescriptor.LastUpdatedAt) &&
			                 !string.IsNullOrEmpty(_itemDescriptor.ItemId);
			_uploadedElements.style.display = isUploaded ? DisplayStyle.Flex : DisplayStyle.None;
			_unUploadedElements.style.display = isUploaded ? DisplayStyle.None : DisplayStyle.Flex;
			// Text fields are left untouched when not uploaded, so they may still hold values from
			// an earlier refresh.
			if (!isUploaded) return;

			_lastUpdatedAtText.text = _itemDescriptor.LastUpdatedAt;
			_itemIdText.text = _itemDescriptor.ItemId;
			
			var itemType = _itemDescriptor.VciItemType;
			// Only Prop and Environment have labels; any other item type throws here, which also
			// escapes the finally block after an upload.
			_itemTypeText.text = itemType switch
			{
				VciItemType.Prop => "アイテム",
				VciItemType.Environment => "ロケーション",
				_ => throw new ArgumentOutOfRangeException()
			};
	
			var environment = _itemDescriptor.TsoEnvironment;
			_envText.text = environment.ToString();

			_vciObjectVersionText.text = _itemDescriptor.VciObjectVersion;
			_uniVciVersionText.text = _itemDescriptor.UniVciVersion;
		}

		private void UpdateEnvFieldDisplayState()
		{
			_envField.style.display = DisplayStyle.None;
		}
		
		private string GetLink()
		{
			// Uses the descriptor's stored environment, not the current TSO data, so the link
			// points where the item was registered.
			return TsoEndpoints.BuildItemUrl(_itemDescriptor.TsoEnvironment, _itemDescriptor.ItemId);
		}
		
		private void Link()
		{
			var url = GetLink();
			Application.OpenURL(url);
		}

		private void ShowStatisticsButtonOnClicked()
		{
			TsoItemStatisticsWindow.ShowStatistics(_itemDescriptor);
		}

		private async void ExportUploadButtonOnClicked()
		{
			// Exceptions are caught inside ExportAndUploadVciAsync, so this async void handler
			// only relays the call.
			await ExportAndUploadVciAsync();
		}

		private async UniTask ExportAndUploadVciAsync()
		{
			try
			{
				var tsoData = await ServiceLocator.Resolve<ITsoDataService>().GetAsync(CancellationToken.None);
				// An existing item must be uploaded to the environment it was created in; an empty
				// id skips the check and uploads to whatever environment the TSO data holds.
				if (!string.IsNullOrEmpty(_itemDescriptor.ItemId) &&
				    _itemDescriptor.TsoEnvironment != tsoData.TsoEnvironment)
					throw new Exception("TSO Environment is not match.");

				var vciBytes = TsoItemUploader.ExportItem(_itemDescriptor);
				await TsoItemUploader.UploadAsync(_itemDescriptor, tsoData, vciBytes, true);
				// Version fields are written only after UploadAsync returns without throwing.
				_itemDescriptor.VciObjectVersion = _itemDescriptor.GetComponent<VCIObject>().Meta.version;
				_itemDescriptor.UniVciVersion = "UniVCI-0.41";
				EditorUtility.DisplayDialog(
					"アップロード成功",
					"VCIファイルのアップロードに成功しました。",
					"閉じる");
			}
			catch (Exception e)
			{
				string msg;
				// Web request failures show only the server error text, without the exception
				// details or truncation.
				if (e is UnityWebRequestException ex)
				{
					msg = "VCIファイルのアップロードに失敗しました。\n\nエラー原因:\n";
					msg += ex.Error;
				}
				else
				{
					var reasonMessage = string.Format(
						"VCIファイルのアップロードに失敗しました。\n\nエラー原因:\n{0}\n\n詳細:\n{1}",
						e.Message, e);
					// Caps the dialog text at 2000 characters, e.g. a 2500-character message with
					// stack trace keeps its first 2000.
					msg = reasonMessage.Length > 2000 ? reasonMessage[..2000] : reasonMessage;
				}
				EditorUtility.DisplayDialog("アップロード失敗", msg, "閉じる");
				Debug.LogError(e);
			}
			finally
			{
				// Refreshes panels after success or failure, so a first upload that set the id and
				// time switches to the uploaded view.
				UpdateStatus();
			}
		}
	}
}
