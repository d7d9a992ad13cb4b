#pragma warning disable 169
#pragma warning disable 1591

#pragma warning disable 8305
#pragma warning disable 0105
namespace GaldeVo.Connect.App.GaldeVo_Connect_App_XamlTypeInfo {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal partial class XamlTypeInfoProvider {
        private string[] _typeNameTable;
        private global::System.Type[] _typeTable;
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> _otherProviders ;

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                if (_xamlTypeCacheByType.TryGetValue(type, out xamlType))
                {
                    return xamlType;
                }

                int typeIndex = LookupTypeIndexByType(type);
                if(typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }

                XamlUserType userType = xamlType as XamlUserType;
                if (xamlType == null || (userType != null && userType.IsReturnTypeStub && !userType.IsLocalType))
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType foundXamlType = CheckOtherMetadataProvidersForType(type);
                    if (foundXamlType != null)
                    {
                        if (foundXamlType.IsConstructible || xamlType == null)
                        {
                            xamlType = foundXamlType;
                        }
                    }
                }

                if (xamlType != null) 
                { 
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }
            }

            return xamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                if (_xamlTypeCacheByName.TryGetValue(typeName, out xamlType))
                {
                    return xamlType;
                }

                int typeIndex = LookupTypeIndexByName(typeName);

                if(typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }

                XamlUserType userType = xamlType as XamlUserType;
                if (xamlType == null || (userType != null && userType.IsReturnTypeStub && !userType.IsLocalType))
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType foundXamlType = CheckOtherMetadataProvidersForName(typeName);
                    if (foundXamlType != null)
                    {
                        if (foundXamlType.IsConstructible || xamlType == null)
                        {
                            xamlType = foundXamlType;
                        }
                    }
                }

                if (xamlType != null) 
                { 
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }

            }

            return xamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
            {
                return null;
            }

            global::Microsoft.UI.Xaml.Markup.IXamlMember xamlMember;

            lock (_xamlMembers)
            {
                if (_xamlMembers.TryGetValue(longMemberName, out xamlMember))
                {
                    return xamlMember;
                }

                xamlMember = CreateXamlMember(longMemberName);
                if (xamlMember != null)
                {
                    _xamlMembers.Add(longMemberName, xamlMember);
                }
            }

            return xamlMember;
        }

        private void InitTypeTables()
        {
            _typeNameTable = new string[130];
            _typeNameTable[0] = "Microsoft.UI.Xaml.Controls.XamlControlsResources";
            _typeNameTable[1] = "Microsoft.UI.Xaml.ResourceDictionary";
            _typeNameTable[2] = "Object";
            _typeNameTable[3] = "Boolean";
            _typeNameTable[4] = "Microsoft.UI.Xaml.Controls.NavigationView";
            _typeNameTable[5] = "Microsoft.UI.Xaml.Controls.ContentControl";
            _typeNameTable[6] = "Double";
            _typeNameTable[7] = "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible";
            _typeNameTable[8] = "System.Enum";
            _typeNameTable[9] = "System.ValueType";
            _typeNameTable[10] = "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode";
            _typeNameTable[11] = "Microsoft.UI.Xaml.UIElement";
            _typeNameTable[12] = "System.Collections.Generic.IList`1<Object>";
            _typeNameTable[13] = "Microsoft.UI.Xaml.Controls.AutoSuggestBox";
            _typeNameTable[14] = "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode";
            _typeNameTable[15] = "Microsoft.UI.Xaml.DataTemplate";
            _typeNameTable[16] = "Microsoft.UI.Xaml.Style";
            _typeNameTable[17] = "Microsoft.UI.Xaml.Controls.StyleSelector";
            _typeNameTable[18] = "Microsoft.UI.Xaml.Controls.DataTemplateSelector";
            _typeNameTable[19] = "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode";
            _typeNameTable[20] = "String";
            _typeNameTable[21] = "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus";
            _typeNameTable[22] = "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled";
            _typeNameTable[23] = "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings";
            _typeNameTable[24] = "Microsoft.UI.Xaml.DependencyObject";
            _typeNameTable[25] = "Microsoft.UI.Xaml.Controls.Expander";
            _typeNameTable[26] = "Microsoft.UI.Xaml.Controls.ExpandDirection";
            _typeNameTable[27] = "Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings";
            _typeNameTable[28] = "Microsoft.UI.Xaml.Controls.NavigationViewItem";
            _typeNameTable[29] = "Microsoft.UI.Xaml.Controls.NavigationViewItemBase";
            _typeNameTable[30] = "Microsoft.UI.Xaml.Controls.IconElement";
            _typeNameTable[31] = "Microsoft.UI.Xaml.Controls.InfoBadge";
            _typeNameTable[32] = "Microsoft.UI.Xaml.Controls.Control";
            _typeNameTable[33] = "Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator";
            _typeNameTable[34] = "Microsoft.UI.Xaml.Controls.NavigationViewItemHeader";
            _typeNameTable[35] = "Microsoft.UI.Xaml.Controls.ImageIcon";
            _typeNameTable[36] = "Microsoft.UI.Xaml.Media.ImageSource";
            _typeNameTable[37] = "GaldeVo.Connect.App.MainWindow";
            _typeNameTable[38] = "Microsoft.UI.Xaml.Window";
            _typeNameTable[39] = "GaldeVo.Connect.App.Controls.HelpButton";
            _typeNameTable[40] = "Microsoft.UI.Xaml.Controls.Button";
            _typeNameTable[41] = "GaldeVo.Connect.App.Pages.AgentStatusPage";
            _typeNameTable[42] = "Microsoft.UI.Xaml.Controls.Page";
            _typeNameTable[43] = "Microsoft.UI.Xaml.Controls.UserControl";
            _typeNameTable[44] = "Microsoft.UI.Xaml.Controls.NumberBox";
            _typeNameTable[45] = "Windows.Globalization.NumberFormatting.INumberFormatter2";
            _typeNameTable[46] = "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase";
            _typeNameTable[47] = "Microsoft.UI.Xaml.Media.SolidColorBrush";
            _typeNameTable[48] = "Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode";
            _typeNameTable[49] = "Microsoft.UI.Xaml.TextReadingOrder";
            _typeNameTable[50] = "Microsoft.UI.Xaml.Controls.NumberBoxValidationMode";
            _typeNameTable[51] = "GaldeVo.Connect.App.Pages.ApprovalQueuePage";
            _typeNameTable[52] = "GaldeVo.Connect.App.Pages.AuditLogPage";
            _typeNameTable[53] = "Microsoft.UI.Xaml.Controls.InfoBar";
            _typeNameTable[54] = "Microsoft.UI.Xaml.Controls.InfoBarSeverity";
            _typeNameTable[55] = "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase";
            _typeNameTable[56] = "System.Windows.Input.ICommand";
            _typeNameTable[57] = "Microsoft.UI.Xaml.Controls.IconSource";
            _typeNameTable[58] = "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings";
            _typeNameTable[59] = "Microsoft.UI.Xaml.Controls.ItemsRepeater";
            _typeNameTable[60] = "Microsoft.UI.Xaml.FrameworkElement";
            _typeNameTable[61] = "Microsoft.UI.Xaml.Media.Brush";
            _typeNameTable[62] = "Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider";
            _typeNameTable[63] = "Microsoft.UI.Xaml.Controls.ItemsSourceView";
            _typeNameTable[64] = "Microsoft.UI.Xaml.Controls.Layout";
            _typeNameTable[65] = "GaldeVo.Connect.App.Pages.BrowserValidatorWorkbenchPage";
            _typeNameTable[66] = "GaldeVo.Connect.App.Pages.ChatControlPage";
            _typeNameTable[67] = "Microsoft.UI.Xaml.Controls.ProgressRing";
            _typeNameTable[68] = "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings";
            _typeNameTable[69] = "GaldeVo.Connect.App.Pages.ChatPage";
            _typeNameTable[70] = "Microsoft.UI.Xaml.Controls.TabView";
            _typeNameTable[71] = "Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode";
            _typeNameTable[72] = "Int32";
            _typeNameTable[73] = "Microsoft.UI.Xaml.Controls.TabViewWidthMode";
            _typeNameTable[74] = "Microsoft.UI.Xaml.Controls.TabViewItem";
            _typeNameTable[75] = "Microsoft.UI.Xaml.Controls.ListViewItem";
            _typeNameTable[76] = "Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings";
            _typeNameTable[77] = "Microsoft.UI.Xaml.Controls.ProgressBar";
            _typeNameTable[78] = "Microsoft.UI.Xaml.Controls.Primitives.RangeBase";
            _typeNameTable[79] = "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings";
            _typeNameTable[80] = "GaldeVo.Connect.App.Pages.DashboardPage";
            _typeNameTable[81] = "GaldeVo.Connect.App.Pages.DesktopFeatureReviewPage";
            _typeNameTable[82] = "GaldeVo.Connect.App.Pages.DeveloperGatewayGuidePage";
            _typeNameTable[83] = "GaldeVo.Connect.App.Pages.DevicePairingPage";
            _typeNameTable[84] = "GaldeVo.Connect.App.Pages.DiagnosticsPage";
            _typeNameTable[85] = "GaldeVo.Connect.App.Pages.FilesPage";
            _typeNameTable[86] = "GaldeVo.Connect.App.Pages.FirstLocalSessionWizardPage";
            _typeNameTable[87] = "GaldeVo.Connect.App.Pages.FirstRunDemoPage";
            _typeNameTable[88] = "GaldeVo.Connect.App.Pages.GgufSmokeTestPage";
            _typeNameTable[89] = "GaldeVo.Connect.App.Pages.GovernancePage";
            _typeNameTable[90] = "GaldeVo.Connect.App.Pages.HandoffReadinessPage";
            _typeNameTable[91] = "GaldeVo.Connect.App.Pages.HumanAgentBriefPage";
            _typeNameTable[92] = "GaldeVo.Connect.App.Pages.HumanAgentResponseInboxPage";
            _typeNameTable[93] = "GaldeVo.Connect.App.Pages.HumanDecisionJournalPage";
            _typeNameTable[94] = "GaldeVo.Connect.App.Pages.HumanEvidenceReviewPage";
            _typeNameTable[95] = "GaldeVo.Connect.App.Pages.HumanExperienceGuidePage";
            _typeNameTable[96] = "GaldeVo.Connect.App.Pages.HumanFixItPlannerPage";
            _typeNameTable[97] = "GaldeVo.Connect.App.Pages.HumanLearningPathPage";
            _typeNameTable[98] = "GaldeVo.Connect.App.Pages.HumanMemoryNavigatorPage";
            _typeNameTable[99] = "GaldeVo.Connect.App.Pages.HumanOnboardingWizardPage";
            _typeNameTable[100] = "GaldeVo.Connect.App.Pages.HumanOperatorRunbookPage";
            _typeNameTable[101] = "GaldeVo.Connect.App.Pages.HumanPreFlightReviewPage";
            _typeNameTable[102] = "GaldeVo.Connect.App.Pages.HumanSafeTaskChecklistPage";
            _typeNameTable[103] = "GaldeVo.Connect.App.Pages.HumanSiteClarityPage";
            _typeNameTable[104] = "GaldeVo.Connect.App.Pages.InstallerReadinessPage";
            _typeNameTable[105] = "GaldeVo.Connect.App.Pages.LocalActionQueuePage";
            _typeNameTable[106] = "GaldeVo.Connect.App.Pages.LocalActionRehearsalPage";
            _typeNameTable[107] = "Microsoft.UI.Xaml.Controls.WebView2";
            _typeNameTable[108] = "Microsoft.Web.WebView2.Core.CoreWebView2";
            _typeNameTable[109] = "Windows.UI.Color";
            _typeNameTable[110] = "System.Uri";
            _typeNameTable[111] = "GaldeVo.Connect.App.Pages.MemoryPage";
            _typeNameTable[112] = "GaldeVo.Connect.App.Pages.ModelsPage";
            _typeNameTable[113] = "GaldeVo.Connect.App.Pages.OnboardingPage";
            _typeNameTable[114] = "GaldeVo.Connect.App.Pages.PermissionsPage";
            _typeNameTable[115] = "GaldeVo.Connect.App.Pages.RealDesktopFeatureReviewPage";
            _typeNameTable[116] = "GaldeVo.Connect.App.Pages.ReceiptTimelineReviewPage";
            _typeNameTable[117] = "GaldeVo.Connect.App.Pages.ReleaseEvidenceCenterPage";
            _typeNameTable[118] = "GaldeVo.Connect.App.Pages.ReviewCenterPage";
            _typeNameTable[119] = "GaldeVo.Connect.App.Pages.ReviewExportPage";
            _typeNameTable[120] = "GaldeVo.Connect.App.Pages.RuntimePage";
            _typeNameTable[121] = "GaldeVo.Connect.App.Pages.ScenarioLabPage";
            _typeNameTable[122] = "GaldeVo.Connect.App.Pages.SettingsPage";
            _typeNameTable[123] = "GaldeVo.Connect.App.Pages.SolveliaTalismanClientPage";
            _typeNameTable[124] = "GaldeVo.Connect.App.Pages.UxSmokeTestPage";
            _typeNameTable[125] = "GaldeVo.Connect.App.Pages.WindowsBuildRemediationPage";
            _typeNameTable[126] = "GaldeVo.Connect.App.Pages.WindowsValidationPage";
            _typeNameTable[127] = "Byte";
            _typeNameTable[128] = "Microsoft.UI.Xaml.Controls.TreeViewNode";
            _typeNameTable[129] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>";

            _typeTable = new global::System.Type[130];
            _typeTable[0] = typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources);
            _typeTable[1] = typeof(global::Microsoft.UI.Xaml.ResourceDictionary);
            _typeTable[2] = typeof(object);
            _typeTable[3] = typeof(bool);
            _typeTable[4] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationView);
            _typeTable[5] = typeof(global::Microsoft.UI.Xaml.Controls.ContentControl);
            _typeTable[6] = typeof(double);
            _typeTable[7] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible);
            _typeTable[8] = typeof(global::System.Enum);
            _typeTable[9] = typeof(global::System.ValueType);
            _typeTable[10] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode);
            _typeTable[11] = typeof(global::Microsoft.UI.Xaml.UIElement);
            _typeTable[12] = typeof(global::System.Collections.Generic.IList<object>);
            _typeTable[13] = typeof(global::Microsoft.UI.Xaml.Controls.AutoSuggestBox);
            _typeTable[14] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode);
            _typeTable[15] = typeof(global::Microsoft.UI.Xaml.DataTemplate);
            _typeTable[16] = typeof(global::Microsoft.UI.Xaml.Style);
            _typeTable[17] = typeof(global::Microsoft.UI.Xaml.Controls.StyleSelector);
            _typeTable[18] = typeof(global::Microsoft.UI.Xaml.Controls.DataTemplateSelector);
            _typeTable[19] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode);
            _typeTable[20] = typeof(string);
            _typeTable[21] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus);
            _typeTable[22] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled);
            _typeTable[23] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings);
            _typeTable[24] = typeof(global::Microsoft.UI.Xaml.DependencyObject);
            _typeTable[25] = typeof(global::Microsoft.UI.Xaml.Controls.Expander);
            _typeTable[26] = typeof(global::Microsoft.UI.Xaml.Controls.ExpandDirection);
            _typeTable[27] = typeof(global::Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings);
            _typeTable[28] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItem);
            _typeTable[29] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase);
            _typeTable[30] = typeof(global::Microsoft.UI.Xaml.Controls.IconElement);
            _typeTable[31] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBadge);
            _typeTable[32] = typeof(global::Microsoft.UI.Xaml.Controls.Control);
            _typeTable[33] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator);
            _typeTable[34] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemHeader);
            _typeTable[35] = typeof(global::Microsoft.UI.Xaml.Controls.ImageIcon);
            _typeTable[36] = typeof(global::Microsoft.UI.Xaml.Media.ImageSource);
            _typeTable[37] = typeof(global::GaldeVo.Connect.App.MainWindow);
            _typeTable[38] = typeof(global::Microsoft.UI.Xaml.Window);
            _typeTable[39] = typeof(global::GaldeVo.Connect.App.Controls.HelpButton);
            _typeTable[40] = typeof(global::Microsoft.UI.Xaml.Controls.Button);
            _typeTable[41] = typeof(global::GaldeVo.Connect.App.Pages.AgentStatusPage);
            _typeTable[42] = typeof(global::Microsoft.UI.Xaml.Controls.Page);
            _typeTable[43] = typeof(global::Microsoft.UI.Xaml.Controls.UserControl);
            _typeTable[44] = typeof(global::Microsoft.UI.Xaml.Controls.NumberBox);
            _typeTable[45] = typeof(global::Windows.Globalization.NumberFormatting.INumberFormatter2);
            _typeTable[46] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase);
            _typeTable[47] = typeof(global::Microsoft.UI.Xaml.Media.SolidColorBrush);
            _typeTable[48] = typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode);
            _typeTable[49] = typeof(global::Microsoft.UI.Xaml.TextReadingOrder);
            _typeTable[50] = typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode);
            _typeTable[51] = typeof(global::GaldeVo.Connect.App.Pages.ApprovalQueuePage);
            _typeTable[52] = typeof(global::GaldeVo.Connect.App.Pages.AuditLogPage);
            _typeTable[53] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBar);
            _typeTable[54] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity);
            _typeTable[55] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase);
            _typeTable[56] = typeof(global::System.Windows.Input.ICommand);
            _typeTable[57] = typeof(global::Microsoft.UI.Xaml.Controls.IconSource);
            _typeTable[58] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings);
            _typeTable[59] = typeof(global::Microsoft.UI.Xaml.Controls.ItemsRepeater);
            _typeTable[60] = typeof(global::Microsoft.UI.Xaml.FrameworkElement);
            _typeTable[61] = typeof(global::Microsoft.UI.Xaml.Media.Brush);
            _typeTable[62] = typeof(global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider);
            _typeTable[63] = typeof(global::Microsoft.UI.Xaml.Controls.ItemsSourceView);
            _typeTable[64] = typeof(global::Microsoft.UI.Xaml.Controls.Layout);
            _typeTable[65] = typeof(global::GaldeVo.Connect.App.Pages.BrowserValidatorWorkbenchPage);
            _typeTable[66] = typeof(global::GaldeVo.Connect.App.Pages.ChatControlPage);
            _typeTable[67] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing);
            _typeTable[68] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings);
            _typeTable[69] = typeof(global::GaldeVo.Connect.App.Pages.ChatPage);
            _typeTable[70] = typeof(global::Microsoft.UI.Xaml.Controls.TabView);
            _typeTable[71] = typeof(global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode);
            _typeTable[72] = typeof(int);
            _typeTable[73] = typeof(global::Microsoft.UI.Xaml.Controls.TabViewWidthMode);
            _typeTable[74] = typeof(global::Microsoft.UI.Xaml.Controls.TabViewItem);
            _typeTable[75] = typeof(global::Microsoft.UI.Xaml.Controls.ListViewItem);
            _typeTable[76] = typeof(global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings);
            _typeTable[77] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar);
            _typeTable[78] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase);
            _typeTable[79] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings);
            _typeTable[80] = typeof(global::GaldeVo.Connect.App.Pages.DashboardPage);
            _typeTable[81] = typeof(global::GaldeVo.Connect.App.Pages.DesktopFeatureReviewPage);
            _typeTable[82] = typeof(global::GaldeVo.Connect.App.Pages.DeveloperGatewayGuidePage);
            _typeTable[83] = typeof(global::GaldeVo.Connect.App.Pages.DevicePairingPage);
            _typeTable[84] = typeof(global::GaldeVo.Connect.App.Pages.DiagnosticsPage);
            _typeTable[85] = typeof(global::GaldeVo.Connect.App.Pages.FilesPage);
            _typeTable[86] = typeof(global::GaldeVo.Connect.App.Pages.FirstLocalSessionWizardPage);
            _typeTable[87] = typeof(global::GaldeVo.Connect.App.Pages.FirstRunDemoPage);
            _typeTable[88] = typeof(global::GaldeVo.Connect.App.Pages.GgufSmokeTestPage);
            _typeTable[89] = typeof(global::GaldeVo.Connect.App.Pages.GovernancePage);
            _typeTable[90] = typeof(global::GaldeVo.Connect.App.Pages.HandoffReadinessPage);
            _typeTable[91] = typeof(global::GaldeVo.Connect.App.Pages.HumanAgentBriefPage);
            _typeTable[92] = typeof(global::GaldeVo.Connect.App.Pages.HumanAgentResponseInboxPage);
            _typeTable[93] = typeof(global::GaldeVo.Connect.App.Pages.HumanDecisionJournalPage);
            _typeTable[94] = typeof(global::GaldeVo.Connect.App.Pages.HumanEvidenceReviewPage);
            _typeTable[95] = typeof(global::GaldeVo.Connect.App.Pages.HumanExperienceGuidePage);
            _typeTable[96] = typeof(global::GaldeVo.Connect.App.Pages.HumanFixItPlannerPage);
            _typeTable[97] = typeof(global::GaldeVo.Connect.App.Pages.HumanLearningPathPage);
            _typeTable[98] = typeof(global::GaldeVo.Connect.App.Pages.HumanMemoryNavigatorPage);
            _typeTable[99] = typeof(global::GaldeVo.Connect.App.Pages.HumanOnboardingWizardPage);
            _typeTable[100] = typeof(global::GaldeVo.Connect.App.Pages.HumanOperatorRunbookPage);
            _typeTable[101] = typeof(global::GaldeVo.Connect.App.Pages.HumanPreFlightReviewPage);
            _typeTable[102] = typeof(global::GaldeVo.Connect.App.Pages.HumanSafeTaskChecklistPage);
            _typeTable[103] = typeof(global::GaldeVo.Connect.App.Pages.HumanSiteClarityPage);
            _typeTable[104] = typeof(global::GaldeVo.Connect.App.Pages.InstallerReadinessPage);
            _typeTable[105] = typeof(global::GaldeVo.Connect.App.Pages.LocalActionQueuePage);
            _typeTable[106] = typeof(global::GaldeVo.Connect.App.Pages.LocalActionRehearsalPage);
            _typeTable[107] = typeof(global::Microsoft.UI.Xaml.Controls.WebView2);
            _typeTable[108] = typeof(global::Microsoft.Web.WebView2.Core.CoreWebView2);
            _typeTable[109] = typeof(global::Windows.UI.Color);
            _typeTable[110] = typeof(global::System.Uri);
            _typeTable[111] = typeof(global::GaldeVo.Connect.App.Pages.MemoryPage);
            _typeTable[112] = typeof(global::GaldeVo.Connect.App.Pages.ModelsPage);
            _typeTable[113] = typeof(global::GaldeVo.Connect.App.Pages.OnboardingPage);
            _typeTable[114] = typeof(global::GaldeVo.Connect.App.Pages.PermissionsPage);
            _typeTable[115] = typeof(global::GaldeVo.Connect.App.Pages.RealDesktopFeatureReviewPage);
            _typeTable[116] = typeof(global::GaldeVo.Connect.App.Pages.ReceiptTimelineReviewPage);
            _typeTable[117] = typeof(global::GaldeVo.Connect.App.Pages.ReleaseEvidenceCenterPage);
            _typeTable[118] = typeof(global::GaldeVo.Connect.App.Pages.ReviewCenterPage);
            _typeTable[119] = typeof(global::GaldeVo.Connect.App.Pages.ReviewExportPage);
            _typeTable[120] = typeof(global::GaldeVo.Connect.App.Pages.RuntimePage);
            _typeTable[121] = typeof(global::GaldeVo.Connect.App.Pages.ScenarioLabPage);
            _typeTable[122] = typeof(global::GaldeVo.Connect.App.Pages.SettingsPage);
            _typeTable[123] = typeof(global::GaldeVo.Connect.App.Pages.SolveliaTalismanClientPage);
            _typeTable[124] = typeof(global::GaldeVo.Connect.App.Pages.UxSmokeTestPage);
            _typeTable[125] = typeof(global::GaldeVo.Connect.App.Pages.WindowsBuildRemediationPage);
            _typeTable[126] = typeof(global::GaldeVo.Connect.App.Pages.WindowsValidationPage);
            _typeTable[127] = typeof(global::System.Byte);
            _typeTable[128] = typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode);
            _typeTable[129] = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>);
        }

        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }

            for (int i = 0; i < _typeNameTable.Length; i++)
            {
                if (0 == string.CompareOrdinal(_typeNameTable[i], typeName))
                {
                    return i;
                }
            }

            return -1;
        }

        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }

            for (int i = 0; i < _typeTable.Length; i++)
            {
                if (type == _typeTable[i])
                {
                    return i;
                }
            }

            return -1;
        }

        private object Activate_0_XamlControlsResources() { return new global::Microsoft.UI.Xaml.Controls.XamlControlsResources(); }
        private object Activate_4_NavigationView() { return new global::Microsoft.UI.Xaml.Controls.NavigationView(); }
        private object Activate_23_NavigationViewTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings(); }
        private object Activate_25_Expander() { return new global::Microsoft.UI.Xaml.Controls.Expander(); }
        private object Activate_28_NavigationViewItem() { return new global::Microsoft.UI.Xaml.Controls.NavigationViewItem(); }
        private object Activate_31_InfoBadge() { return new global::Microsoft.UI.Xaml.Controls.InfoBadge(); }
        private object Activate_33_NavigationViewItemSeparator() { return new global::Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator(); }
        private object Activate_34_NavigationViewItemHeader() { return new global::Microsoft.UI.Xaml.Controls.NavigationViewItemHeader(); }
        private object Activate_35_ImageIcon() { return new global::Microsoft.UI.Xaml.Controls.ImageIcon(); }
        private object Activate_37_MainWindow() { return new global::GaldeVo.Connect.App.MainWindow(); }
        private object Activate_39_HelpButton() { return new global::GaldeVo.Connect.App.Controls.HelpButton(); }
        private object Activate_41_AgentStatusPage() { return new global::GaldeVo.Connect.App.Pages.AgentStatusPage(); }
        private object Activate_44_NumberBox() { return new global::Microsoft.UI.Xaml.Controls.NumberBox(); }
        private object Activate_51_ApprovalQueuePage() { return new global::GaldeVo.Connect.App.Pages.ApprovalQueuePage(); }
        private object Activate_52_AuditLogPage() { return new global::GaldeVo.Connect.App.Pages.AuditLogPage(); }
        private object Activate_53_InfoBar() { return new global::Microsoft.UI.Xaml.Controls.InfoBar(); }
        private object Activate_58_InfoBarTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings(); }
        private object Activate_59_ItemsRepeater() { return new global::Microsoft.UI.Xaml.Controls.ItemsRepeater(); }
        private object Activate_62_ItemCollectionTransitionProvider() { return new global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider(); }
        private object Activate_65_BrowserValidatorWorkbenchPage() { return new global::GaldeVo.Connect.App.Pages.BrowserValidatorWorkbenchPage(); }
    }
}

#pragma warning restore 1591
