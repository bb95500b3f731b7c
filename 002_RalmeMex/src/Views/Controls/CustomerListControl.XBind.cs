using System;
using RalmeMex.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.System;

namespace RalmeMex.Views.Controls
{
    public sealed partial class CustomerListControl : UserControl
    {
        private async void OpenPageInBrowser_Click(object sender, RoutedEventArgs e)
        {
            if (_contextVisitor == null || string.IsNullOrWhiteSpace(_contextVisitor.CurrentPage))
            {
                return;
            }

            if (TryCreateWebUri(_contextVisitor.CurrentPage, out var uri))
            {
                await Launcher.LaunchUriAsync(uri);
            }
        }

        private async void ExpandedOpenEmail_Click(object sender, RoutedEventArgs e)
        {
            if (_contextVisitor == null || string.IsNullOrWhiteSpace(_contextVisitor.Email))
            {
                return;
            }

            var mailtoUri = "mailto:" + _contextVisitor.Email;
            if (Uri.TryCreate(mailtoUri, UriKind.Absolute, out var uri))
            {
                await Launcher.LaunchUriAsync(uri);
            }
        }

        private async void ExpandedOpenReferrer_Click(object sender, RoutedEventArgs e)
        {
            if (_contextVisitor == null || string.IsNullOrWhiteSpace(_contextVisitor.Referrer))
            {
                return;
            }

            if (TryCreateWebUri(_contextVisitor.Referrer, out var uri))
            {
                await Launcher.LaunchUriAsync(uri);
            }
        }

        private async void OpenReferrerInBrowser_Click(object sender, RoutedEventArgs e)
        {
            if (_contextVisitor == null || string.IsNullOrWhiteSpace(_contextVisitor.Referrer))
            {
                return;
            }

            if (TryCreateWebUri(_contextVisitor.Referrer, out var uri))
            {
                await Launcher.LaunchUriAsync(uri);
            }
        }

        private static bool TryCreateWebUri(string value, out Uri uri)
        {
            if (Uri.TryCreate(value, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return true;
            }

            uri = null;
            return false;
        }

        private partial class CustomerListControl_obj55_Bindings :
            global::Microsoft.UI.Xaml.IDataTemplateExtension,
            global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent,
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            ICustomerListControl_Bindings
        {

            private void Update_CountryFlagImagePath(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // CountryFlagImagePath
                    CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(this.obj113, (global::Microsoft.UI.Xaml.Media.ImageSource)this.LookupConverter("StringToImageSourceConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.ImageSource), null, null), null);
                }
            }
            private void Update_HasCountryFlag(global::System.Boolean obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // HasCountryFlag
                    CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj113, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_LocationDisplay(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // LocationDisplay
                    CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj114, obj, null);
                }
            }
            private void Update_HasCurrentPageAction(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // HasCurrentPageAction
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj64, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj84, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj104, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_HasPageHistoryAction(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // HasPageHistoryAction
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj65, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj85, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_HasReferrerAction(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // HasReferrerAction
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj66, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_HasProductPageAction(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // HasProductPageAction
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj67, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_HasEmailAction(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // HasEmailAction
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj68, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_HasUserInfoAction(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // HasUserInfoAction
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj69, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_HasUserProfileAction(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // HasUserProfileAction
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj70, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ExpandedIdentityText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // ExpandedIdentityText
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj72, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj87, obj, null);
                }
            }
            private void Update_ExpandedTechText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // ExpandedTechText
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj73, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj88, obj, null);
                }
            }
            private void Update_ExpandedProductText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // ExpandedProductText
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj74, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj89, obj, null);
                }
            }
            private void Update_ExpandedContextText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // ExpandedContextText
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj75, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj90, obj, null);
                }
            }
            private void Update_ExpandedUrlText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // ExpandedUrlText
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj76, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj91, obj, null);
                }
            }
            private void Update_ExpandedReferrerText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // ExpandedReferrerText
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj77, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj92, obj, null);
                }
            }
            private void Update_ExpandedHistoryText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // ExpandedHistoryText
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj78, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj93, obj, null);
                }
            }
            private void Update_ExpandedRecentPagesText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // ExpandedRecentPagesText
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj79, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj94, obj, null);
                }
            }
            private void Update_CurrentPage(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // CurrentPage
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj104, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj104, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj105, obj, null);
                }
            }
            private void Update_CurrentPageHost(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // CurrentPageHost
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj105, obj, null);
                }
            }
            private void Update_Referrer(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // Referrer
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj102, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj102, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj103, obj, null);
                }
            }
            private void Update_ReferrerHost(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // ReferrerHost
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj103, obj, null);
                }
            }
            private void Update_HasReferrerLink(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // HasReferrerLink
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj102, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Status(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // Status
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj107, obj, null);
                }
            }
            private void Update_StatusBrush(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // StatusBrush
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Shapes_Shape_Fill(this.obj106, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj107, obj, null);
                }
            }
            private void Update_DisplayLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // DisplayLabel
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj108, obj, null);
                }
            }
            private void Update_IsAnonymous(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // IsAnonymous
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj109, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_IsReturningVisitor(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // IsReturningVisitor
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj110, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_IsIgnored(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // IsIgnored
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj111, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_IsPinned(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // IsPinned
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj112, (global::Microsoft.UI.Xaml.Visibility)this.LookupConverter("BooleanToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_SessionCount(int obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // SessionCount
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj98, obj.ToString(), null);
                }
            }
            private void Update_Hostname(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // Hostname
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj99, obj, null);
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj108, obj, null);
                }
            }

            private void Update_IP(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // IP
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj99, obj, null);
                }
            }
            private void Update_PlatformSummary(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // PlatformSummary
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj100, obj, null);
                }
            }
            private void Update_Keyword(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // Keyword
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj101, obj, null);
                }
            }
            private void Update_Country(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // Country
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj95, obj, null);
                }
            }
            private void Update_Question(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // Question
                   CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj96, obj, null);
                }
            }
            private void Update_DurationDisplay(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    // DurationDisplay
                    CustomerListControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj97, obj, null);
                }
            }



            [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2602")]
            [System.Diagnostics.DebuggerNonUserCode]
            private class CustomerListControl_obj55_BindingsTracking
            {
                private global::System.WeakReference<CustomerListControl_obj55_Bindings> weakRefToBindingObj; 

                public CustomerListControl_obj55_BindingsTracking(CustomerListControl_obj55_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<CustomerListControl_obj55_Bindings>(obj);
                }

                public CustomerListControl_obj55_Bindings TryGetBindingObject()
                {
                    CustomerListControl_obj55_Bindings bindingObject = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }

                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_(null);
                }

                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    CustomerListControl_obj55_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        global::RalmeMex.ViewModels.VisitorItem obj = sender as global::RalmeMex.ViewModels.VisitorItem;

                        if (string.IsNullOrEmpty(propName))
                        {
                            if (obj != null)
                            {
                                bindings.Update_ShowInlineDetails(obj.ShowInlineDetails, DATA_CHANGED);
                                bindings.Update_DurationDisplay(obj.DurationDisplay, DATA_CHANGED);
                            }
                        }
                        else if (propName == "ShowInlineDetails")
                        {
                            if (obj != null)
                            {
                                bindings.Update_ShowInlineDetails(obj.ShowInlineDetails, DATA_CHANGED);
                            }
                        }
                        else if (propName == "DurationDisplay")
                        {
                            if (obj != null)
                            {
                                bindings.Update_DurationDisplay(obj.DurationDisplay, DATA_CHANGED);
                            }
                        }

                    }
                }
                public void UpdateChildListeners_(global::RalmeMex.ViewModels.VisitorItem obj)
                {
                    CustomerListControl_obj55_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        if (bindings.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= PropertyChanged_;
                        }
                        if (obj != null)
                        {
                            bindings.dataRoot = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                        }
                    }
                }
            }
        }
    }
}
