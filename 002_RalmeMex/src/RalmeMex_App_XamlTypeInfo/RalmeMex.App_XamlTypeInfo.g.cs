namespace RalmeMex.RalmeMex_App_XamlTypeInfo
{
    using System;
    using System.Collections.Generic;
    
    internal partial class XamlTypeInfoProvider
    {
        private List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> OtherProviders
        {
            get
            {
                if (_otherProviders == null)
                {
                    List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> newProviders = new List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>();
                    _otherProviders = newProviders;
                    global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xamlControlsXamlMetaDataProvider = new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
                    newProviders.Add(xamlControlsXamlMetaDataProvider);
                }
                return _otherProviders;
            }
        }

        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForName(string typeName)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType foundXamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;

            foreach(global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xmp in OtherProviders)
            {
                foundXamlType = xmp.GetXamlType(typeName);
                if (foundXamlType != null)
                {
                    if (foundXamlType.IsConstructible)
                    {
                        return foundXamlType;                        
                    }
                    xamlType = foundXamlType;
                }
            }
            return xamlType;
        }
            private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType foundXamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;

            foreach(global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xmp in OtherProviders)
            {
                foundXamlType = xmp.GetXamlType(type);
                if (foundXamlType != null)
                {
                    if (foundXamlType.IsConstructible)
                    {
                        return foundXamlType;                        
                    }
                    xamlType = foundXamlType;
                }
            }
            return xamlType;
        }
            private object get_0_BoolToVisibilityConverter_IsInverted(object instance)
            {
                return ((global::RalmeMex.Converters.BoolToVisibilityConverter)instance).IsInverted;
            }
                private void set_0_BoolToVisibilityConverter_IsInverted(object instance, object Value)
            {
                ((global::RalmeMex.Converters.BoolToVisibilityConverter)instance).IsInverted = (bool) Value;
            }
                        private object get_1_XamlControlsResources_UseCompactResources(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources;
            }
                private void set_1_XamlControlsResources_UseCompactResources(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources = (bool) Value;
            }
                        private object get_2_MenuBar_Items(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.MenuBar)instance).Items;
            }
                        private object get_3_MenuBarItem_Items(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.MenuBarItem)instance).Items;
            }
                        private object get_4_MenuBarItem_Title(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.MenuBarItem)instance).Title;
            }
                private void set_4_MenuBarItem_Title(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.MenuBarItem)instance).Title = (global::System.String) Value;
            }
                        private object get_5_ProgressRing_IsActive(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive;
            }
                private void set_5_ProgressRing_IsActive(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive = (bool) Value;
            }
                        private object get_6_ProgressRing_IsIndeterminate(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate;
            }
                private void set_6_ProgressRing_IsIndeterminate(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate = (bool) Value;
            }
                        private object get_7_ProgressRing_Maximum(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum;
            }
                private void set_7_ProgressRing_Maximum(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum = (double) Value;
            }
                        private object get_8_ProgressRing_Minimum(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum;
            }
                private void set_8_ProgressRing_Minimum(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum = (double) Value;
            }
                        private object get_9_ProgressRing_TemplateSettings(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).TemplateSettings;
            }
                        private object get_10_ProgressRing_Value(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value;
            }
                private void set_10_ProgressRing_Value(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value = (double) Value;
            }
                        private object get_11_InfoBadge_Value(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBadge)instance).Value;
            }
                private void set_11_InfoBadge_Value(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBadge)instance).Value = (System.Int32) Value;
            }
                        private object get_12_InfoBadge_IconSource(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBadge)instance).IconSource;
            }
                private void set_12_InfoBadge_IconSource(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBadge)instance).IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource) Value;
            }
                        private object get_13_InfoBadge_TemplateSettings(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBadge)instance).TemplateSettings;
            }
                        private object get_14_NotificationPanelControl_Notifications(object instance)
            {
                return ((global::RalmeMex.Views.Controls.NotificationPanelControl)instance).Notifications;
            }
                private void set_14_NotificationPanelControl_Notifications(object instance, object Value)
            {
                ((global::RalmeMex.Views.Controls.NotificationPanelControl)instance).Notifications = (global::System.Collections.ObjectModel.ObservableCollection<global::RalmeMex.ViewModels.NotificationItem>) Value;
            }
                        private object get_15_NotificationItem_Timestamp(object instance)
            {
                return ((global::RalmeMex.ViewModels.NotificationItem)instance).Timestamp;
            }
                private void set_15_NotificationItem_Timestamp(object instance, object Value)
            {
                ((global::RalmeMex.ViewModels.NotificationItem)instance).Timestamp = (global::System.DateTime) Value;
            }
                        private object get_16_NotificationItem_Title(object instance)
            {
                return ((global::RalmeMex.ViewModels.NotificationItem)instance).Title;
            }
                private void set_16_NotificationItem_Title(object instance, object Value)
            {
                ((global::RalmeMex.ViewModels.NotificationItem)instance).Title = (global::System.String) Value;
            }
                        private object get_17_NotificationItem_Description(object instance)
            {
                return ((global::RalmeMex.ViewModels.NotificationItem)instance).Description;
            }
                private void set_17_NotificationItem_Description(object instance, object Value)
            {
                ((global::RalmeMex.ViewModels.NotificationItem)instance).Description = (global::System.String) Value;
            }
                        private object get_18_NotificationItem_Glyph(object instance)
            {
                return ((global::RalmeMex.ViewModels.NotificationItem)instance).Glyph;
            }
                private void set_18_NotificationItem_Glyph(object instance, object Value)
            {
                ((global::RalmeMex.ViewModels.NotificationItem)instance).Glyph = (global::System.String) Value;
            }
                        private object get_19_NotificationItem_Type(object instance)
            {
                return ((global::RalmeMex.ViewModels.NotificationItem)instance).Type;
            }
                private void set_19_NotificationItem_Type(object instance, object Value)
            {
                ((global::RalmeMex.ViewModels.NotificationItem)instance).Type = (global::RalmeMex.ViewModels.NotificationType) Value;
            }
                        private object get_20_NotificationItem_TimeDisplay(object instance)
            {
                return ((global::RalmeMex.ViewModels.NotificationItem)instance).TimeDisplay;
            }
                        private object get_21_Color_A(object instance)
            {
                global::Windows.UI.Color that = (global::Windows.UI.Color)(instance);
                return that.A;
            }
                private void set_21_Color_A(object instance, object Value)
            {
                global::Windows.UI.Color that = (global::Windows.UI.Color)(instance);
                that.A = (System.Byte) Value;
            }
                        private object get_22_Color_R(object instance)
            {
                global::Windows.UI.Color that = (global::Windows.UI.Color)(instance);
                return that.R;
            }
                private void set_22_Color_R(object instance, object Value)
            {
                global::Windows.UI.Color that = (global::Windows.UI.Color)(instance);
                that.R = (System.Byte) Value;
            }
                        private object get_23_Color_G(object instance)
            {
                global::Windows.UI.Color that = (global::Windows.UI.Color)(instance);
                return that.G;
            }
                private void set_23_Color_G(object instance, object Value)
            {
                global::Windows.UI.Color that = (global::Windows.UI.Color)(instance);
                that.G = (System.Byte) Value;
            }
                        private object get_24_Color_B(object instance)
            {
                global::Windows.UI.Color that = (global::Windows.UI.Color)(instance);
                return that.B;
            }
                private void set_24_Color_B(object instance, object Value)
            {
                global::Windows.UI.Color that = (global::Windows.UI.Color)(instance);
                that.B = (System.Byte) Value;
            }
                        private object get_25_TreeView_SelectionMode(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectionMode;
            }
                private void set_25_TreeView_SelectionMode(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectionMode = (global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode) Value;
            }
                        private object get_26_TreeView_ItemTemplate(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplate;
            }
                private void set_26_TreeView_ItemTemplate(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplate = (global::Microsoft.UI.Xaml.DataTemplate) Value;
            }
                        private object get_27_TreeView_ItemContainerTransitions(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerTransitions;
            }
                private void set_27_TreeView_ItemContainerTransitions(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerTransitions = (global::Microsoft.UI.Xaml.Media.Animation.TransitionCollection) Value;
            }
                        private object get_28_TreeView_CanDragItems(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanDragItems;
            }
                private void set_28_TreeView_CanDragItems(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanDragItems = (bool) Value;
            }
                        private object get_29_TreeView_CanReorderItems(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanReorderItems;
            }
                private void set_29_TreeView_CanReorderItems(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanReorderItems = (bool) Value;
            }
                        private object get_30_TreeView_ItemContainerStyle(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyle;
            }
                private void set_30_TreeView_ItemContainerStyle(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyle = (global::Microsoft.UI.Xaml.Style) Value;
            }
                        private object get_31_TreeView_ItemContainerStyleSelector(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyleSelector;
            }
                private void set_31_TreeView_ItemContainerStyleSelector(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyleSelector = (global::Microsoft.UI.Xaml.Controls.StyleSelector) Value;
            }
                        private object get_32_TreeView_ItemTemplateSelector(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplateSelector;
            }
                private void set_32_TreeView_ItemTemplateSelector(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector) Value;
            }
                        private object get_33_TreeView_ItemsSource(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemsSource;
            }
                private void set_33_TreeView_ItemsSource(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemsSource = (object) Value;
            }
                        private object get_34_TreeView_RootNodes(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).RootNodes;
            }
                        private object get_35_TreeViewNode_Children(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Children;
            }
                        private object get_36_TreeViewNode_Content(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content;
            }
                private void set_36_TreeViewNode_Content(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content = (object) Value;
            }
                        private object get_37_TreeViewNode_Depth(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Depth;
            }
                        private object get_38_TreeViewNode_HasChildren(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasChildren;
            }
                        private object get_39_TreeViewNode_HasUnrealizedChildren(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren;
            }
                private void set_39_TreeViewNode_HasUnrealizedChildren(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren = (bool) Value;
            }
                        private object get_40_TreeViewNode_IsExpanded(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded;
            }
                private void set_40_TreeViewNode_IsExpanded(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded = (bool) Value;
            }
                        private object get_41_TreeViewNode_Parent(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Parent;
            }
                        private object get_42_TreeView_SelectedItem(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedItem;
            }
                private void set_42_TreeView_SelectedItem(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedItem = (object) Value;
            }
                        private object get_43_TreeView_SelectedItems(object instance)
            {
                return (System.Collections.Generic.IList<object>)((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedItems;
            }
                        private object get_44_TreeView_SelectedNode(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedNode;
            }
                private void set_44_TreeView_SelectedNode(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedNode = (global::Microsoft.UI.Xaml.Controls.TreeViewNode) Value;
            }
                        private object get_45_TreeView_SelectedNodes(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedNodes;
            }
                        private object get_46_InfoBar_Content(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Content;
            }
                private void set_46_InfoBar_Content(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Content = (object) Value;
            }
                        private object get_47_InfoBar_IsClosable(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsClosable;
            }
                private void set_47_InfoBar_IsClosable(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsClosable = (bool) Value;
            }
                        private object get_48_InfoBar_IsOpen(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsOpen;
            }
                private void set_48_InfoBar_IsOpen(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsOpen = (bool) Value;
            }
                        private object get_49_InfoBar_Severity(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Severity;
            }
                private void set_49_InfoBar_Severity(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Severity = (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity) Value;
            }
                        private object get_50_InfoBar_Title(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Title;
            }
                private void set_50_InfoBar_Title(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Title = (global::System.String) Value;
            }
                        private object get_51_InfoBar_ActionButton(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ActionButton;
            }
                private void set_51_InfoBar_ActionButton(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ActionButton = (global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase) Value;
            }
                        private object get_52_InfoBar_CloseButtonCommand(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommand;
            }
                private void set_52_InfoBar_CloseButtonCommand(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommand = (global::System.Windows.Input.ICommand) Value;
            }
                        private object get_53_InfoBar_CloseButtonCommandParameter(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommandParameter;
            }
                private void set_53_InfoBar_CloseButtonCommandParameter(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommandParameter = (object) Value;
            }
                        private object get_54_InfoBar_CloseButtonStyle(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonStyle;
            }
                private void set_54_InfoBar_CloseButtonStyle(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonStyle = (global::Microsoft.UI.Xaml.Style) Value;
            }
                        private object get_55_InfoBar_ContentTemplate(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ContentTemplate;
            }
                private void set_55_InfoBar_ContentTemplate(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ContentTemplate = (global::Microsoft.UI.Xaml.DataTemplate) Value;
            }
                        private object get_56_InfoBar_IconSource(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IconSource;
            }
                private void set_56_InfoBar_IconSource(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource) Value;
            }
                        private object get_57_InfoBar_IsIconVisible(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsIconVisible;
            }
                private void set_57_InfoBar_IsIconVisible(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsIconVisible = (bool) Value;
            }
                        private object get_58_InfoBar_Message(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Message;
            }
                private void set_58_InfoBar_Message(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Message = (global::System.String) Value;
            }
                        private object get_59_InfoBar_TemplateSettings(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).TemplateSettings;
            }
                        private object get_60_PersonPicture_BadgeGlyph(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeGlyph;
            }
                private void set_60_PersonPicture_BadgeGlyph(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeGlyph = (global::System.String) Value;
            }
                        private object get_61_PersonPicture_BadgeImageSource(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeImageSource;
            }
                private void set_61_PersonPicture_BadgeImageSource(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeImageSource = (global::Microsoft.UI.Xaml.Media.ImageSource) Value;
            }
                        private object get_62_PersonPicture_BadgeNumber(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeNumber;
            }
                private void set_62_PersonPicture_BadgeNumber(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeNumber = (System.Int32) Value;
            }
                        private object get_63_PersonPicture_BadgeText(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeText;
            }
                private void set_63_PersonPicture_BadgeText(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeText = (global::System.String) Value;
            }
                        private object get_64_PersonPicture_Contact(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).Contact;
            }
                private void set_64_PersonPicture_Contact(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).Contact = (global::Windows.ApplicationModel.Contacts.Contact) Value;
            }
                        private object get_65_PersonPicture_DisplayName(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).DisplayName;
            }
                private void set_65_PersonPicture_DisplayName(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).DisplayName = (global::System.String) Value;
            }
                        private object get_66_PersonPicture_Initials(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).Initials;
            }
                private void set_66_PersonPicture_Initials(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).Initials = (global::System.String) Value;
            }
                        private object get_67_PersonPicture_IsGroup(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).IsGroup;
            }
                private void set_67_PersonPicture_IsGroup(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).IsGroup = (bool) Value;
            }
                        private object get_68_PersonPicture_PreferSmallImage(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).PreferSmallImage;
            }
                private void set_68_PersonPicture_PreferSmallImage(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).PreferSmallImage = (bool) Value;
            }
                        private object get_69_PersonPicture_ProfilePicture(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).ProfilePicture;
            }
                private void set_69_PersonPicture_ProfilePicture(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).ProfilePicture = (global::Microsoft.UI.Xaml.Media.ImageSource) Value;
            }
                        private object get_70_PersonPicture_TemplateSettings(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).TemplateSettings;
            }
                        private object get_71_ChatPanel_CustomerId(object instance)
            {
                return ((global::RalmeMex.Views.Controls.ChatPanel)instance).CustomerId;
            }
                        private object get_72_ChatPanel_CustomerName(object instance)
            {
                return ((global::RalmeMex.Views.Controls.ChatPanel)instance).CustomerName;
            }
                        private object get_73_ChatPanel_UnreadCount(object instance)
            {
                return ((global::RalmeMex.Views.Controls.ChatPanel)instance).UnreadCount;
            }
                        private object get_74_ChatPanel_IsActiveTab(object instance)
            {
                return ((global::RalmeMex.Views.Controls.ChatPanel)instance).IsActiveTab;
            }
                private void set_74_ChatPanel_IsActiveTab(object instance, object Value)
            {
                ((global::RalmeMex.Views.Controls.ChatPanel)instance).IsActiveTab = (bool) Value;
            }
                        private object get_75_TabViewItem_Header(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).Header;
            }
                private void set_75_TabViewItem_Header(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).Header = (object) Value;
            }
                        private object get_76_TabViewItem_IsClosable(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).IsClosable;
            }
                private void set_76_TabViewItem_IsClosable(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).IsClosable = (bool) Value;
            }
                        private object get_77_TabViewItem_IconSource(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).IconSource;
            }
                private void set_77_TabViewItem_IconSource(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource) Value;
            }
                        private object get_78_TabViewItem_HeaderTemplate(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).HeaderTemplate;
            }
                private void set_78_TabViewItem_HeaderTemplate(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate) Value;
            }
                        private object get_79_TabViewItem_TabViewTemplateSettings(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TabViewItem)instance).TabViewTemplateSettings;
            }
                        private object get_80_CornerRadius_TopLeft(object instance)
            {
                global::Microsoft.UI.Xaml.CornerRadius that = (global::Microsoft.UI.Xaml.CornerRadius)(instance);
                return that.TopLeft;
            }
                private void set_80_CornerRadius_TopLeft(object instance, object Value)
            {
                global::Microsoft.UI.Xaml.CornerRadius that = (global::Microsoft.UI.Xaml.CornerRadius)(instance);
                that.TopLeft = (System.Double) Value;
            }
                        private object get_81_CornerRadius_TopRight(object instance)
            {
                global::Microsoft.UI.Xaml.CornerRadius that = (global::Microsoft.UI.Xaml.CornerRadius)(instance);
                return that.TopRight;
            }
                private void set_81_CornerRadius_TopRight(object instance, object Value)
            {
                global::Microsoft.UI.Xaml.CornerRadius that = (global::Microsoft.UI.Xaml.CornerRadius)(instance);
                that.TopRight = (System.Double) Value;
            }
                        private object get_82_CornerRadius_BottomRight(object instance)
            {
                global::Microsoft.UI.Xaml.CornerRadius that = (global::Microsoft.UI.Xaml.CornerRadius)(instance);
                return that.BottomRight;
            }
                private void set_82_CornerRadius_BottomRight(object instance, object Value)
            {
                global::Microsoft.UI.Xaml.CornerRadius that = (global::Microsoft.UI.Xaml.CornerRadius)(instance);
                that.BottomRight = (System.Double) Value;
            }
                        private object get_83_CornerRadius_BottomLeft(object instance)
            {
                global::Microsoft.UI.Xaml.CornerRadius that = (global::Microsoft.UI.Xaml.CornerRadius)(instance);
                return that.BottomLeft;
            }
                private void set_83_CornerRadius_BottomLeft(object instance, object Value)
            {
                global::Microsoft.UI.Xaml.CornerRadius that = (global::Microsoft.UI.Xaml.CornerRadius)(instance);
                that.BottomLeft = (System.Double) Value;
            }
                        private object get_84_TabView_TabItems(object instance)
            {
                return (System.Collections.Generic.IList<object>)((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabItems;
            }
                        private object get_85_TabView_IsAddTabButtonVisible(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).IsAddTabButtonVisible;
            }
                private void set_85_TabView_IsAddTabButtonVisible(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TabView)instance).IsAddTabButtonVisible = (bool) Value;
            }
                        private object get_86_TabView_TabWidthMode(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabWidthMode;
            }
                private void set_86_TabView_TabWidthMode(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabWidthMode = (global::Microsoft.UI.Xaml.Controls.TabViewWidthMode) Value;
            }
                        private object get_87_TabView_CloseButtonOverlayMode(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CloseButtonOverlayMode;
            }
                private void set_87_TabView_CloseButtonOverlayMode(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CloseButtonOverlayMode = (global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode) Value;
            }
                        private object get_88_TabView_CanDragTabs(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanDragTabs;
            }
                private void set_88_TabView_CanDragTabs(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanDragTabs = (bool) Value;
            }
                        private object get_89_TabView_CanReorderTabs(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanReorderTabs;
            }
                private void set_89_TabView_CanReorderTabs(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TabView)instance).CanReorderTabs = (bool) Value;
            }
                        private object get_90_TabView_TabStripHeader(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripHeader;
            }
                private void set_90_TabView_TabStripHeader(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripHeader = (object) Value;
            }
                        private object get_91_TabView_TabStripFooter(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripFooter;
            }
                private void set_91_TabView_TabStripFooter(object instance, object Value)
            {
                ((global::Microsoft.UI.Xaml.Controls.TabView)instance).TabStripFooter = (object) Value;
            }
                        private object get_92_TabView_AddTabButtonCommand(object instance)
            {
                return ((global::Microsoft.UI.Xaml.Controls.TabView)instance).AddTabButtonCommand;
            }
    }
}
