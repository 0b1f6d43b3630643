using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TreeView;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Logging;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views
{
    public class AbstractContentView : Xamarin.Forms.ContentView
    {
        public ITMatixClient NorsalixClient { get; set; }

        public IKeyValueStoreService KeyValueStoreService { get; set; }
        public IClipboardService ClipboardService { get; set; }
        protected ILocaService Loca { get; set; }

        protected ICodeScannerService CodeScannerService { get; set; }

        public AbstractContentView()
        {
            this.ClipboardService = Resolver.Resolve<IClipboardService>();
            this.NorsalixClient = Resolver.Resolve<ITMatixClient>();
            this.KeyValueStoreService = Resolver.Resolve<IKeyValueStoreService>();
            this.CodeScannerService = Resolver.Resolve<ICodeScannerService>();
            this.Loca = Resolver.Resolve<ILocaService>();
        }

    
        public String LoadParam(string ParamName)
        {
           
            if (KeyValueStoreService != null)
            {
                return KeyValueStoreService.Load(CurrentAppId + "_" + ParamName);
            }

            return null;
        }

        public void SetParam(string ParamName, string value)
        {
          
            if (KeyValueStoreService != null)
            {
                KeyValueStoreService.Save(CurrentAppId + "_" + ParamName, value);
            }
        }

        public class ValidationException : Exception
        {
            public List<string> Errors { get; set; }

            public ValidationException(List<string> errors)
            {
                Errors = errors;
            }
        }

        public string CurrentAppId
        {
            get
            {
                var page = BaseContentPage.Current as ContentUIPage;
                if (page != null && page.LandaRialication != null)
                {
                    return page.LandaRialication.Id;
                }
                return "";
            }
        }
    }
}
