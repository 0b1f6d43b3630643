/*
 * Works out which of the camera, location and storage permissions the current UI needs but does
 * not have. Handle asks each handler whether it is needed and, only then, whether it is granted,
 * and returns the missing ones. A handler counts as needed when its BaseNeeded override says so or
 * when some element of the UI structure, found by descending through "container" and "form"
 * containers, needs it. Grant checks go through a device settings service or the geolocator, both
 * resolved from the XLabs Resolver.
 */
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using XLabs.Platform.Services.GeoLocation;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Pages
{
  public class AdditionalPermissionHandler
  {
    /// <summary>
    /// One handler per permission; Handle reports in the order this dictionary enumerates.
    /// </summary>
    private Dictionary<CrossPermission, PermissionHandler> HandlerMapping;

    private UIBase UIBase { get; set; }

    public AdditionalPermissionHandler(UIBase uiBase)
    {
      this.UIBase = uiBase;
      this.HandlerMapping = new Dictionary<CrossPermission, PermissionHandler>()
      {
        { CrossPermission.Camera, new CameraPermissionHandler(this.UIBase) },
        { CrossPermission.Location, new LocationPermissionHandler(this.UIBase) },
        { CrossPermission.Storage, new StoragePermissionHandler(this.UIBase) }
      };
    }

    public List<CrossPermission> Handle()
    {
      List<CrossPermission> ret = new List<CrossPermission>();
      foreach (var handler in this.HandlerMapping)
      {
        // Because of the short-circuit, IsGranted is only asked for permissions that are needed;
        // an empty result means nothing is missing.
        if (handler.Value.IsNeeded()&&!handler.Value.IsGranted())
        {
          ret.Add(handler.Key);
        }
      }
      return ret;
    }
    
  }

  public abstract class PermissionHandler
  {
    private IDeviceSettingsService deviceSettingsService;

    protected abstract bool IsPermissionNeededForElement(ViewContainer container);

    public abstract bool IsGranted();

    public UIBase UIBase { get; private set; }

    /// <summary>
    /// Resolved on first access and cached for the life of the handler.
    /// </summary>
    public IDeviceSettingsService DeviceSettingsService
    {
        get
        {
            if (this.deviceSettingsService == null)
            {
                this.deviceSettingsService = Resolver.Resolve<IDeviceSettingsService>();
            }
            return this.deviceSettingsService;
        }
    }

    public PermissionHandler(UIBase uiBase)
    {
      this.UIBase = uiBase;
    }

    /// <summary>
    /// Stops at the first element that needs the permission; with no elements and no base need it
    /// returns false.
    /// </summary>
    public virtual bool IsNeeded()
    {
      if (this.BaseNeeded())
      {
        return true;
      }

      bool result = false;
      foreach (ViewContainer container in this.UIBase.UIStructure.Elements)
      {
        result = this.IsPermissionNeeded(container);
        if (result)
        {
          return result;
        }
      }
      return result;
    }
        
    /// <summary>
    /// Containers of type "container" and "form" are not tested themselves; their children are
    /// searched depth first and the search stops at the first child that needs the permission. Any
    /// other type is a leaf handed to IsPermissionNeededForElement.
    /// </summary>
    protected bool IsPermissionNeeded(ViewContainer container)
    {
      if (container.ContainerType == "container")
      {
        var baseContainer = container as BaseContainer;
        bool result = false;
        foreach (ViewContainer child in baseContainer.Children)
        {
          result = this.IsPermissionNeeded(child);
          if (result)
          {
            break;
          }
        }
        return result;
      }
      else if(container.ContainerType == "form")
      {
        var baseContainer = container as FormContainer;
        bool result = false;
        foreach (ViewContainer child in baseContainer.Children)
        {
          result = this.IsPermissionNeeded(child);
          if (result)
          {
            break;
          }
        }
        return result;
      }

      return this.IsPermissionNeededForElement(container);
       
    }

    protected virtual bool BaseNeeded()
    {
      return false;
    }
  }

  public class CameraPermissionHandler : PermissionHandler
  {
    public CameraPermissionHandler(UIBase uiBase) : base(uiBase)
    {
    }

    public override bool IsGranted()
    {
      return this.DeviceSettingsService.HasPermissionForCamera();
    }

    protected override bool IsPermissionNeededForElement(ViewContainer container)
    {
      
      if (container.ContainerType == "input")
      {
        var inputContainer = container as InputContainer;
        if (inputContainer != null && (inputContainer.DataType.AllowScanner && inputContainer.DataType.IsScannerEnabled))
        {
          return true;
        }
      }
      else if (container.ContainerType == "workflowbutton")
      {
        var button = container as WorkflowButtonContainer;
        // For a non-null button this is true for image buttons, and for text buttons only when the
        // scanner is enabled.
        if (button != null && button.DataType == WorkflowButtonContainer.WorkflowDataType.Image || button.DataType == WorkflowButtonContainer.WorkflowDataType.Text && button.IsScannerEnabled)
        {
          return true;
        }
      }
      else if (container.ContainerType == "arcontainer")
      {
        // "arcontainer" and "onboarding" elements always count as needing the camera.
        return true;
      }
      else if (container.ContainerType == "onboarding")
      {
        return true;
      }

      return false;
    }
  }


  public class LocationPermissionHandler : PermissionHandler
  {

    public LocationPermissionHandler(UIBase uiBase) : base(uiBase)
    {
    }

    protected override bool BaseNeeded()
    {
      // Location is needed only through the background sender setting; no element needs it, as
      // IsPermissionNeededForElement returns false.
      if (this.UIBase != null && this.UIBase.BackgroundSenderConfig != null && this.UIBase.BackgroundSenderConfig.IsLocationServicesRequired)
      {
        return true;
      }
      return false;
    }


    public override bool IsGranted()
    {
      // Checks whether geolocation is enabled, resolving the geolocator anew on each call.
      return Resolver.Resolve<IGeolocator>().IsGeolocationEnabled;
    }

    protected override bool IsPermissionNeededForElement(ViewContainer container)
    {
      return false;
    }
  }

  internal class StoragePermissionHandler : PermissionHandler
  {
    public StoragePermissionHandler(UIBase uiBase) : base(uiBase)
    {
    }

    protected override bool BaseNeeded()
    {
      // Storage is counted as needed whenever the background sender config requires location
      // services, in addition to any "hybridweb" element.
      if (this.UIBase != null && this.UIBase.BackgroundSenderConfig != null && this.UIBase.BackgroundSenderConfig.IsLocationServicesRequired)
      {
        return true;
      }
      return false;
    }

    public override bool IsGranted()
    {
      return this.DeviceSettingsService.HasPermissionForStorage();
    }

    protected override bool IsPermissionNeededForElement(ViewContainer container)
    {
      if (container.ContainerType == "hybridweb")
      {
        return true;
      }
      return false;
    }
  }

}
