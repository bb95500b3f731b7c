#pragma warning disable 1591

namespace RalmeMex.RalmeMex_App_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            string typeName = _typeNameTable[typeIndex];
            global::System.Type userType = _typeTable[typeIndex];

            switch (typeIndex)
            {
                case 0: // BoolToVisibilityConverter
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        type.Activator = Activate_0_BoolToVisibilityConverter;
                        type.StaticInitializer = StaticInitializer_0_BoolToVisibilityConverter;
                        type.AddMemberName("IsInverted");
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 1: // Microsoft.UI.Xaml.Controls.MenuBarSelectionChangedEventArgs
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 2: // Microsoft.UI.Xaml.Controls.TreeViewItemInvokedEventArgs
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 3: // StringToImageSourceConverter
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        type.Activator = Activate_3_StringToImageSourceConverter;
                        type.StaticInitializer = StaticInitializer_3_StringToImageSourceConverter;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 4: // Microsoft.UI.Xaml.Controls.XamlControlsResources
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                        type.Activator = Activate_4_XamlControlsResources;
                        type.StaticInitializer = StaticInitializer_4_XamlControlsResources;
                        type.DictionaryAdd = MapAdd_4_XamlControlsResources;
                        type.AddMemberName("UseCompactResources");
                        xamlType = type;
                    }
                    break;

                case 5: // Microsoft.UI.Xaml.Controls.MenuBarItemInvokedEventArgs
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 6: // Microsoft.UI.Xaml.Controls.MenuBar
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        type.Activator = Activate_6_MenuBar;
                        type.StaticInitializer = StaticInitializer_6_MenuBar;
                        type.AddMemberName("Items");
                        type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.MenuBar.Items");
                        xamlType = type;
                    }
                    break;

                case 7: // Microsoft.UI.Xaml.Controls.MenuBarSelectionChangedEventHandler
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 8: // System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuBarItem>
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                        type.CollectionAdd = VectorAdd_8_IList;
                        type.StaticInitializer = StaticInitializer_8_IList;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 9: // Microsoft.UI.Xaml.Controls.MenuBarItem
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        type.Activator = Activate_9_MenuBarItem;
                        type.StaticInitializer = StaticInitializer_9_MenuBarItem;
                        type.AddMemberName("Items");
                        type.AddMemberName("Title");
                        type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.MenuBarItem.Items");
                        xamlType = type;
                    }
                    break;

                case 10: // System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                        type.CollectionAdd = VectorAdd_10_IList;
                        type.StaticInitializer = StaticInitializer_10_IList;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 11: // Microsoft.UI.Xaml.Controls.MenuBarItemInvokedEventHandler
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 12: // Microsoft.UI.Xaml.Controls.NavigationViewItemClickedEventArgs
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 13: // RalmeMex.Views.StatusBarControl
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        type.Activator = Activate_13_StatusBarControl;
                        type.StaticInitializer = StaticInitializer_13_StatusBarControl;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 14: // Microsoft.UI.Xaml.Controls.TabViewTabCloseRequestedEventArgs
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 15: // RalmeMex.Views.ChatTabControl
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        type.Activator = Activate_15_ChatTabControl;
                        type.StaticInitializer = StaticInitializer_15_ChatTabControl;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 16: // RalmeMex.Views.CustomerListControl
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        type.Activator = Activate_16_CustomerListControl;
                        type.StaticInitializer = StaticInitializer_16_CustomerListControl;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 17: // RalmeMex.Views.AgentTreeControl
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        type.Activator = Activate_17_AgentTreeControl;
                        type.StaticInitializer = StaticInitializer_17_AgentTreeControl;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 18: // RalmeMex.Views.VisitorQueueControl
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        type.Activator = Activate_18_VisitorQueueControl;
                        type.StaticInitializer = StaticInitializer_18_VisitorQueueControl;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 19: // Microsoft.UI.Xaml.Controls.ProgressRing
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        type.Activator = Activate_19_ProgressRing;
                        type.StaticInitializer = StaticInitializer_19_ProgressRing;
                        type.AddMemberName("IsActive");
                        type.AddMemberName("IsIndeterminate");
                        type.AddMemberName("Maximum");
                        type.AddMemberName("Minimum");
                        type.AddMemberName("TemplateSettings");
                        type.AddMemberName("Value");
                        xamlType = type;
                    }
                    break;

                case 20: // Microsoft.UI.Xaml.Controls.RangeBaseValueChangedEventHandler
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 21: // Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        type.StaticInitializer = StaticInitializer_21_ProgressRingTemplateSettings;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 22: // System.Double
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 23: // Microsoft.UI.Xaml.Controls.DropDownButton
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button"));
                        type.Activator = Activate_23_DropDownButton;
                        type.StaticInitializer = StaticInitializer_23_DropDownButton;
                        xamlType = type;
                    }
                    break;

                case 24: // Microsoft.UI.Xaml.Shapes.Path
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 25: // Microsoft.UI.Xaml.Controls.NumberBoxValueChangedEventHandler
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 26: // Microsoft.UI.Xaml.Controls.InfoBadge
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        type.Activator = Activate_26_InfoBadge;
                        type.StaticInitializer = StaticInitializer_26_InfoBadge;
                        type.AddMemberName("Value");
                        type.AddMemberName("IconSource");
                        type.AddMemberName("TemplateSettings");
                        xamlType = type;
                    }
                    break;

                case 27:
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 28: // System.Int32
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 29: // Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        type.StaticInitializer = StaticInitializer_29_InfoBadgeTemplateSettings;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 30: // RalmeMex.Views.NotificationPanelControl
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        type.Activator = Activate_30_NotificationPanelControl;
                        type.StaticInitializer = StaticInitializer_30_NotificationPanelControl;
                        type.AddMemberName("Notifications");
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 31: // System.Collections.ObjectModel.ObservableCollection`1<RalmeMex.ViewModels.NotificationItem>
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<RalmeMex.ViewModels.NotificationItem>"));
                        type.CollectionAdd = VectorAdd_31_ObservableCollection;
                        type.StaticInitializer = StaticInitializer_31_ObservableCollection;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 32: // System.Collections.ObjectModel.Collection`1<RalmeMex.ViewModels.NotificationItem>
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        type.Activator = Activate_32_Collection;
                        type.CollectionAdd = VectorAdd_32_Collection;
                        type.StaticInitializer = StaticInitializer_32_Collection;
                        xamlType = type;
                    }
                    break;

                case 33: // RalmeMex.ViewModels.NotificationItem
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        type.Activator = Activate_33_NotificationItem;
                        type.StaticInitializer = StaticInitializer_33_NotificationItem;
                        type.AddMemberName("Timestamp");
                        type.AddMemberName("Title");
                        type.AddMemberName("Description");
                        type.AddMemberName("Glyph");
                        type.AddMemberName("Type");
                        type.AddMemberName("TimeDisplay");
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 34: // System.DateTime
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                        type.StaticInitializer = StaticInitializer_34_DateTime;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 35: // System.ValueType
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        type.StaticInitializer = StaticInitializer_35_ValueType;
                        xamlType = type;
                    }
                    break;

                case 36: // RalmeMex.ViewModels.NotificationType
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        type.StaticInitializer = StaticInitializer_36_NotificationType;
                        type.AddEnumValue("Connection", RalmeMex.ViewModels.NotificationType.Connection);
                        type.AddEnumValue("NewVisitor", RalmeMex.ViewModels.NotificationType.NewVisitor);
                        type.AddEnumValue("AgentStatus", RalmeMex.ViewModels.NotificationType.AgentStatus);
                        type.AddEnumValue("Transfer", RalmeMex.ViewModels.NotificationType.Transfer);
                        type.AddEnumValue("System", RalmeMex.ViewModels.NotificationType.System);
                        type.AddEnumValue("Whisper", RalmeMex.ViewModels.NotificationType.Whisper);
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 37: // System.Enum
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                        type.StaticInitializer = StaticInitializer_37_Enum;
                        xamlType = type;
                    }
                    break;

                case 38: // RalmeMex.Views.MainWindow
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        type.StaticInitializer = StaticInitializer_38_MainWindow;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 39: // System.Object
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 40: // Windows.UI.Color
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                        type.StaticInitializer = StaticInitializer_40_Color;
                        type.AddMemberName("A");
                        type.AddMemberName("R");
                        type.AddMemberName("G");
                        type.AddMemberName("B");
                        xamlType = type;
                    }
                    break;

                case 41: // Byte
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                        type.StaticInitializer = StaticInitializer_41_Byte;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 42: // RalmeMex.Views.StatusToColorConverter
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        type.Activator = Activate_42_StatusToColorConverter;
                        type.StaticInitializer = StaticInitializer_42_StatusToColorConverter;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 43: // Microsoft.UI.Xaml.Controls.TreeView
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        type.Activator = Activate_43_TreeView;
                        type.StaticInitializer = StaticInitializer_43_TreeView;
                        type.AddMemberName("SelectionMode");
                        type.AddMemberName("ItemTemplate");
                        type.AddMemberName("ItemContainerTransitions");
                        type.AddMemberName("CanDragItems");
                        type.AddMemberName("CanReorderItems");
                        type.AddMemberName("ItemContainerStyle");
                        type.AddMemberName("ItemContainerStyleSelector");
                        type.AddMemberName("ItemTemplateSelector");
                        type.AddMemberName("ItemsSource");
                        type.AddMemberName("RootNodes");
                        type.AddMemberName("SelectedItem");
                        type.AddMemberName("SelectedItems");
                        type.AddMemberName("SelectedNode");
                        type.AddMemberName("SelectedNodes");
                        xamlType = type;
                    }
                    break;

                case 44: // Microsoft.UI.Xaml.Controls.TreeViewSelectionMode
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        type.StaticInitializer = StaticInitializer_44_TreeViewSelectionMode;
                        type.AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode.None);
                        type.AddEnumValue("Single", global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode.Single);
                        type.AddEnumValue("Multiple", global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode.Multiple);
                        xamlType = type;
                    }
                    break;

                case 45: // System.String
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 46: // Windows.Foundation.IAsyncOperation`1<Windows.Storage.StorageFile>
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 47: // System.Type
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 48: // Windows.Storage.StorageFile
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 49: // Microsoft.UI.Xaml.Controls.TreeViewItemInvokedEventHandler
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 50: // System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                        type.CollectionAdd = VectorAdd_50_IList;
                        type.StaticInitializer = StaticInitializer_50_IList;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 51: // Microsoft.UI.Xaml.Controls.TreeViewNode
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        type.Activator = Activate_51_TreeViewNode;
                        type.StaticInitializer = StaticInitializer_51_TreeViewNode;
                        type.AddMemberName("Children");
                        type.AddMemberName("Content");
                        type.AddMemberName("Depth");
                        type.AddMemberName("HasChildren");
                        type.AddMemberName("HasUnrealizedChildren");
                        type.AddMemberName("IsExpanded");
                        type.AddMemberName("Parent");
                        type.SetIsBindable();
                        xamlType = type;
                    }
                    break;

                case 52: // System.Collections.Generic.IList`1<System.Object>
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                        type.CollectionAdd = VectorAdd_52_IList;
                        type.StaticInitializer = StaticInitializer_52_IList;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 53: // RalmeMex.Views.SupportPanelControl
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        type.Activator = Activate_53_SupportPanelControl;
                        type.StaticInitializer = StaticInitializer_53_SupportPanelControl;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 54: // Microsoft.UI.Xaml.Controls.InfoBar
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        type.Activator = Activate_54_InfoBar;
                        type.StaticInitializer = StaticInitializer_54_InfoBar;
                        type.AddMemberName("Content");
                        type.AddMemberName("IsClosable");
                        type.AddMemberName("IsOpen");
                        type.AddMemberName("Severity");
                        type.AddMemberName("Title");
                        type.AddMemberName("ActionButton");
                        type.AddMemberName("CloseButtonCommand");
                        type.AddMemberName("CloseButtonCommandParameter");
                        type.AddMemberName("CloseButtonStyle");
                        type.AddMemberName("ContentTemplate");
                        type.AddMemberName("IconSource");
                        type.AddMemberName("IsIconVisible");
                        type.AddMemberName("Message");
                        type.AddMemberName("TemplateSettings");
                        type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                        xamlType = type;
                    }
                    break;

                case 55: // Microsoft.UI.Xaml.Controls.InfoBarSeverity
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        type.StaticInitializer = StaticInitializer_55_InfoBarSeverity;
                        type.AddEnumValue("Informational", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
                        type.AddEnumValue("Success", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
                        type.AddEnumValue("Warning", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
                        type.AddEnumValue("Error", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
                        xamlType = type;
                    }
                    break;

                case 56:
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 57: // System.Windows.Input.ICommand
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                        type.StaticInitializer = StaticInitializer_57_ICommand;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 58: // Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        type.StaticInitializer = StaticInitializer_58_InfoBarTemplateSettings;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 59: // EmojiPicker
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        type.Activator = Activate_59_EmojiPicker;
                        type.StaticInitializer = StaticInitializer_59_EmojiPicker;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 60: // Microsoft.UI.Xaml.Controls.PersonPicture
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        type.Activator = Activate_60_PersonPicture;
                        type.StaticInitializer = StaticInitializer_60_PersonPicture;
                        type.AddMemberName("BadgeGlyph");
                        type.AddMemberName("BadgeImageSource");
                        type.AddMemberName("BadgeNumber");
                        type.AddMemberName("BadgeText");
                        type.AddMemberName("Contact");
                        type.AddMemberName("DisplayName");
                        type.AddMemberName("Initials");
                        type.AddMemberName("IsGroup");
                        type.AddMemberName("PreferSmallImage");
                        type.AddMemberName("ProfilePicture");
                        type.AddMemberName("TemplateSettings");
                        xamlType = type;
                    }
                    break;

                case 61:
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 62: // Windows.ApplicationModel.Contacts.Contact
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        type.StaticInitializer = StaticInitializer_62_Contact;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 63: // Microsoft.UI.Xaml.Controls.PersonPictureTemplateSettings
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        type.StaticInitializer = StaticInitializer_63_PersonPictureTemplateSettings;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 64: // RalmeMex.Views.ChatPanel
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        type.Activator = Activate_64_ChatPanel;
                        type.StaticInitializer = StaticInitializer_64_ChatPanel;
                        type.AddMemberName("CustomerId");
                        type.AddMemberName("CustomerName");
                        type.AddMemberName("UnreadCount");
                        type.AddMemberName("IsActiveTab");
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 65: // Microsoft.UI.Xaml.Controls.TabViewItem
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ListViewItem"));
                        type.Activator = Activate_65_TabViewItem;
                        type.StaticInitializer = StaticInitializer_65_TabViewItem;
                        type.AddMemberName("Header");
                        type.AddMemberName("IsClosable");
                        type.AddMemberName("IconSource");
                        type.AddMemberName("HeaderTemplate");
                        type.AddMemberName("TabViewTemplateSettings");
                        xamlType = type;
                    }
                    break;

                case 66: // Microsoft.UI.Xaml.Controls.TabViewItemTabCloseRequestedEventHandler
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 67: // Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        type.StaticInitializer = StaticInitializer_67_TabViewItemTemplateSettings;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 68: // Microsoft.UI.Xaml.CornerRadius
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                        type.StaticInitializer = StaticInitializer_68_CornerRadius;
                        type.AddMemberName("TopLeft");
                        type.AddMemberName("TopRight");
                        type.AddMemberName("BottomRight");
                        type.AddMemberName("BottomLeft");
                        xamlType = type;
                    }
                    break;

                case 69: // Microsoft.UI.Xaml.Controls.TabView
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        type.Activator = Activate_69_TabView;
                        type.StaticInitializer = StaticInitializer_69_TabView;
                        type.AddMemberName("TabItems");
                        type.AddMemberName("IsAddTabButtonVisible");
                        type.AddMemberName("TabWidthMode");
                        type.AddMemberName("CloseButtonOverlayMode");
                        type.AddMemberName("CanDragTabs");
                        type.AddMemberName("CanReorderTabs");
                        type.AddMemberName("TabStripHeader");
                        type.AddMemberName("TabStripFooter");
                        type.AddMemberName("AddTabButtonCommand");
                        type.AddMemberName("AddTabButtonCommandParameter");
                        type.AddMemberName("AllowDropTabs");
                        type.AddMemberName("CanTearOutTabs");
                        type.AddMemberName("SelectedIndex");
                        type.AddMemberName("SelectedItem");
                        type.AddMemberName("TabItemTemplate");
                        type.AddMemberName("TabItemTemplateSelector");
                        type.AddMemberName("TabItemsSource");
                        type.AddMemberName("TabStripFooterTemplate");
                        type.AddMemberName("TabStripHeaderTemplate");
                        type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.TabView.TabItems");
                        xamlType = type;
                    }
                    break;

                case 70: // Microsoft.UI.Xaml.Controls.TabViewWidthMode
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        type.StaticInitializer = StaticInitializer_70_TabViewWidthMode;
                        type.AddEnumValue("Equal", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.Equal);
                        type.AddEnumValue("SizeToContent", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.SizeToContent);
                        type.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.Compact);
                        xamlType = type;
                    }
                    break;

                case 71: // Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        type.StaticInitializer = StaticInitializer_71_TabViewCloseButtonOverlayMode;
                        type.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Auto);
                        type.AddEnumValue("OnPointerOver", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.OnPointerOver);
                        type.AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Always);
                        xamlType = type;
                    }
                    break;

                case 72: // Microsoft.UI.Xaml.Controls.ItemsRepeater
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                        type.Activator = Activate_72_ItemsRepeater;
                        type.StaticInitializer = StaticInitializer_72_ItemsRepeater;
                        type.AddMemberName("ItemTemplate");
                        type.AddMemberName("Layout");
                        type.AddMemberName("Background");
                        type.AddMemberName("HorizontalCacheLength");
                        type.AddMemberName("ItemTransitionProvider");
                        type.AddMemberName("ItemsSource");
                        type.AddMemberName("ItemsSourceView");
                        type.AddMemberName("VerticalCacheLength");
                        type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
                        xamlType = type;
                    }
                    break;

                case 73: // Microsoft.UI.Xaml.Media.Brush
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 74: // Microsoft.UI.Xaml.Controls.Layout
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        type.StaticInitializer = StaticInitializer_74_Layout;
                        type.AddMemberName("IndexBasedLayoutOrientation");
                        xamlType = type;
                    }
                    break;

                case 75: // Microsoft.UI.Xaml.Controls.ElementFactory
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 76: // Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        type.StaticInitializer = StaticInitializer_76_ItemCollectionTransitionProvider;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 77: // Microsoft.UI.Xaml.Controls.ItemsSourceView
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        type.StaticInitializer = StaticInitializer_77_ItemsSourceView;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 78: // Microsoft.UI.Xaml.Controls.UniformGridLayout
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                        type.Activator = Activate_78_UniformGridLayout;
                        type.StaticInitializer = StaticInitializer_78_UniformGridLayout;
                        type.AddMemberName("MinItemWidth");
                        type.AddMemberName("MinItemHeight");
                        type.AddMemberName("MinColumnSpacing");
                        type.AddMemberName("MinRowSpacing");
                        type.AddMemberName("ItemsJustification");
                        type.AddMemberName("ItemsStretch");
                        type.AddMemberName("MaximumRowsOrColumns");
                        type.AddMemberName("Orientation");
                        xamlType = type;
                    }
                    break;

                case 79: // Microsoft.UI.Xaml.Controls.VirtualizingLayout
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout"));
                        type.Activator = Activate_79_VirtualizingLayout;
                        type.StaticInitializer = StaticInitializer_79_VirtualizingLayout;
                        xamlType = type;
                    }
                    break;

                case 80: // Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        type.StaticInitializer = StaticInitializer_80_UniformGridLayoutItemsJustification;
                        type.AddEnumValue("Start", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.Start);
                        type.AddEnumValue("Center", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.Center);
                        type.AddEnumValue("End", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.End);
                        type.AddEnumValue("SpaceAround", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.SpaceAround);
                        type.AddEnumValue("SpaceBetween", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.SpaceBetween);
                        type.AddEnumValue("SpaceEvenly", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.SpaceEvenly);
                        xamlType = type;
                    }
                    break;

                case 81: // Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        type.StaticInitializer = StaticInitializer_81_UniformGridLayoutItemsStretch;
                        type.AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch.None);
                        type.AddEnumValue("Fill", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch.Fill);
                        type.AddEnumValue("Uniform", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch.Uniform);
                        xamlType = type;
                    }
                    break;

                case 82: // Microsoft.UI.Xaml.Controls.Orientation
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 83: // Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        type.StaticInitializer = StaticInitializer_83_IndexBasedLayoutOrientation;
                        type.AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.None);
                        type.AddEnumValue("TopToBottom", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.TopToBottom);
                        type.AddEnumValue("LeftToRight", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.LeftToRight);
                        xamlType = type;
                    }
                    break;

                case 84: // Microsoft.Web.WebView2.WinUI.WebView2
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                        type.Activator = Activate_84_WebView2;
                        type.StaticInitializer = StaticInitializer_84_WebView2;
                        type.AddMemberName("CanGoBack");
                        type.AddMemberName("CanGoForward");
                        type.AddMemberName("CoreWebView2");
                        type.AddMemberName("DefaultBackgroundColor");
                        type.AddMemberName("Source");
                        xamlType = type;
                    }
                    break;

                case 85: // Microsoft.Web.WebView2.Core.CoreWebView2
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        type.StaticInitializer = StaticInitializer_85_CoreWebView2;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 86: // System.Uri
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        type.StaticInitializer = StaticInitializer_86_Uri;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 87: // Microsoft.UI.Xaml.Controls.Expander
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                        type.Activator = Activate_87_Expander;
                        type.StaticInitializer = StaticInitializer_87_Expander;
                        type.AddMemberName("IsExpanded");
                        type.AddMemberName("Header");
                        type.AddMemberName("ExpandDirection");
                        type.AddMemberName("HeaderTemplate");
                        type.AddMemberName("HeaderTemplateSelector");
                        type.AddMemberName("TemplateSettings");
                        xamlType = type;
                    }
                    break;

                case 88: // Microsoft.UI.Xaml.Controls.ExpandDirection
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        type.StaticInitializer = StaticInitializer_88_ExpandDirection;
                        type.AddEnumValue("Down", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Down);
                        type.AddEnumValue("Up", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Up);
                        xamlType = type;
                    }
                    break;

                case 89: // Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        type.StaticInitializer = StaticInitializer_89_ExpanderTemplateSettings;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 90: // Microsoft.UI.Xaml.Controls.StackLayout
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                        type.Activator = Activate_90_StackLayout;
                        type.StaticInitializer = StaticInitializer_90_StackLayout;
                        type.AddMemberName("Spacing");
                        type.AddMemberName("Orientation");
                        xamlType = type;
                    }
                    break;

                case 91: // RalmeMex.Views.AboutDialog
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                        type.Activator = Activate_91_AboutDialog;
                        type.StaticInitializer = StaticInitializer_91_AboutDialog;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 92: // Microsoft.UI.Xaml.Controls.NumberChangedEventArgs
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 93: // Microsoft.UI.Xaml.Controls.NumberBox
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        type.Activator = Activate_93_NumberBox;
                        type.StaticInitializer = StaticInitializer_93_NumberBox;
                        type.AddMemberName("Header");
                        type.AddMemberName("Minimum");
                        type.AddMemberName("Maximum");
                        type.AddMemberName("Value");
                        type.AddMemberName("SpinButtonPlacementMode");
                        type.AddMemberName("AcceptsExpression");
                        type.AddMemberName("Description");
                        type.AddMemberName("HeaderTemplate");
                        type.AddMemberName("IsWrapEnabled");
                        type.AddMemberName("LargeChange");
                        type.AddMemberName("NumberFormatter");
                        type.AddMemberName("PlaceholderText");
                        type.AddMemberName("PreventKeyboardDisplayOnProgrammaticFocus");
                        type.AddMemberName("SelectionFlyout");
                        type.AddMemberName("SelectionHighlightColor");
                        type.AddMemberName("SmallChange");
                        type.AddMemberName("Text");
                        type.AddMemberName("TextReadingOrder");
                        type.AddMemberName("ValidationMode");
                        xamlType = type;
                    }
                    break;

                case 94: // Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        type.StaticInitializer = StaticInitializer_94_NumberBoxSpinButtonPlacementMode;
                        type.AddEnumValue("Hidden", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Hidden);
                        type.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Compact);
                        type.AddEnumValue("Inline", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Inline);
                        xamlType = type;
                    }
                    break;

                case 95: // INumberFormatter2
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                        type.StaticInitializer = StaticInitializer_95_INumberFormatter2;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 96:
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 97: // Windows.System.VirtualKey
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 98: // Windows.System.VirtualKeyModifiers
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 99: // Microsoft.UI.Xaml.Controls.NumberBoxValidationMode
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        type.StaticInitializer = StaticInitializer_99_NumberBoxValidationMode;
                        type.AddEnumValue("InvalidInputOverwritten", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.InvalidInputOverwritten);
                        type.AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.Disabled);
                        xamlType = type;
                    }
                    break;

                case 100: // RalmeMex.Views.AgentSettingsDialog
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                        type.Activator = Activate_100_AgentSettingsDialog;
                        type.StaticInitializer = StaticInitializer_100_AgentSettingsDialog;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 101: // RalmeMex.Views.CannedMessageDialog
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                        type.Activator = Activate_101_CannedMessageDialog;
                        type.StaticInitializer = StaticInitializer_101_CannedMessageDialog;
                        type.AddMemberName("ResponseTitle");
                        type.AddMemberName("Shortcut");
                        type.AddMemberName("MessageContent");
                        type.AddMemberName("IsEditMode");
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 102: // RalmeMex.Views.LicenseDialog
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                        type.Activator = Activate_102_LicenseDialog;
                        type.StaticInitializer = StaticInitializer_102_LicenseDialog;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 103: // RalmeMex.Views.LockDialog
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                        type.Activator = Activate_103_LockDialog;
                        type.StaticInitializer = StaticInitializer_103_LockDialog;
                        type.AddMemberName("EnteredPassword");
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 104: // RalmeMex.Views.PromptDialog
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                        type.Activator = Activate_104_PromptDialog;
                        type.StaticInitializer = StaticInitializer_104_PromptDialog;
                        type.AddMemberName("InputValue");
                        type.AddMemberName("RememberChoice");
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 105: // RalmeMex.Views.RegisterDialog
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                        type.Activator = Activate_105_RegisterDialog;
                        type.StaticInitializer = StaticInitializer_105_RegisterDialog;
                        type.AddMemberName("SiteId");
                        type.AddMemberName("AdminPassword");
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 106: // RalmeMex.Views.SetAgentDialog
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                        type.Activator = Activate_106_SetAgentDialog;
                        type.StaticInitializer = StaticInitializer_106_SetAgentDialog;
                        type.AddMemberName("DisplayName");
                        type.AddMemberName("Department");
                        type.AddMemberName("MaxChats");
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 107: // RalmeMex.Views.LoginPage
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                        type.Activator = Activate_107_LoginPage;
                        type.StaticInitializer = StaticInitializer_107_LoginPage;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 108: // Microsoft.UI.Xaml.PropertyPath
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 109: // RalmeMex.Views.CannedWindow
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        type.Activator = Activate_109_CannedWindow;
                        type.StaticInitializer = StaticInitializer_109_CannedWindow;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 110: // RalmeMex.Views.CustomerDataWindow
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        type.Activator = Activate_110_CustomerDataWindow;
                        type.StaticInitializer = StaticInitializer_110_CustomerDataWindow;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 111: // RalmeMex.Views.DashboardWindow
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        type.Activator = Activate_111_DashboardWindow;
                        type.StaticInitializer = StaticInitializer_111_DashboardWindow;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 112: // RalmeMex.Views.FeedbacksWindow
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        type.Activator = Activate_112_FeedbacksWindow;
                        type.StaticInitializer = StaticInitializer_112_FeedbacksWindow;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 113: // RalmeMex.Views.IgnoreWindow
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        type.Activator = Activate_113_IgnoreWindow;
                        type.StaticInitializer = StaticInitializer_113_IgnoreWindow;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 114: // RalmeMex.Views.SendAnnouncementWindow
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        type.Activator = Activate_114_SendAnnouncementWindow;
                        type.StaticInitializer = StaticInitializer_114_SendAnnouncementWindow;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 115: // RalmeMex.Views.SendMailWindow
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        type.Activator = Activate_115_SendMailWindow;
                        type.StaticInitializer = StaticInitializer_115_SendMailWindow;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 116: // RalmeMex.Views.ServerStatusWindow
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        type.Activator = Activate_116_ServerStatusWindow;
                        type.StaticInitializer = StaticInitializer_116_ServerStatusWindow;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 117: // Microsoft.UI.Xaml.Controls.ProgressBar
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
                        type.Activator = Activate_117_ProgressBar;
                        type.StaticInitializer = StaticInitializer_117_ProgressBar;
                        type.AddMemberName("IsIndeterminate");
                        type.AddMemberName("ShowError");
                        type.AddMemberName("ShowPaused");
                        type.AddMemberName("TemplateSettings");
                        xamlType = type;
                    }
                    break;

                case 118: // Microsoft.UI.Xaml.Controls.Primitives.RangeBase
                    xamlType = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 119: // Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        type.StaticInitializer = StaticInitializer_119_ProgressBarTemplateSettings;
                        type.SetIsReturnTypeStub();
                        xamlType = type;
                    }
                    break;

                case 120: // RalmeMex.Views.SessionsWindow
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        type.Activator = Activate_120_SessionsWindow;
                        type.StaticInitializer = StaticInitializer_120_SessionsWindow;
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;

                case 121: // RalmeMex.Views.WhisperWindow
                    {
                        var type = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        type.Activator = Activate_121_WhisperWindow;
                        type.StaticInitializer = StaticInitializer_121_WhisperWindow;
                        type.AddMemberName("TargetUserId");
                        type.SetIsLocalType();
                        xamlType = type;
                    }
                    break;
            }
            return xamlType;
        }
    }
}
