/*
 * A single shared object asks a registration client for service, upgrade or plugin notifier
 * results on a background thread. It passes non-empty string results to a NotifierHandler. Model,
 * set through SetApplicationParamter, decides whether each job builds a RegSys or a RegSys4
 * client, so that call should come before any Do*Notify call. Only one job runs at a time:
 * requests made while busy wait in a queue, and the completion handler starts them one by one.
 */
#pragma warning disable 1591

namespace Ralbevel
{
namespace ApplicationUtils
{
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using Ralbevel.Registration.RegSys;
using Ralbevel.Registration.RegSys4;


class EMRegSysWrapper {
  /// <summary>
  /// The private constructor means every caller shares this one worker and queue.
  /// </summary>
  public static readonly EMRegSysWrapper Instance = new EMRegSysWrapper();

  private RegSys LocalRegSys;
  private RegSys4 LocalRegSysJson;
  private BackgroundWorker bg;
  /// <summary>
  /// Holds requests made while bg is busy; the Contains check keeps a pending type from being
  /// queued twice.
  /// </summary>
  private Queue notifierTypes;

  public EMREGSYSMODEL Model;

  private int ApplicationID;
  private int LicenseInquiryCode;

  /* Please don't use this constructor use Instance */
  static EMRegSysWrapper() {
    // Explicit static constructor to tell C# compiler
    // not to mark type as beforefieldinit
  }

  private EMRegSysWrapper() {

    bg = new BackgroundWorker();
    notifierTypes = new Queue();

    // Runs on a pool thread and builds and disposes a fresh client for each request.
    bg.DoWork += delegate(object sender, DoWorkEventArgs e) {
      if(this.Model != EMREGSYSMODEL.EMRegSysModelVersion4) {
        using(this.LocalRegSys = new RegSys(this.ApplicationID, this.LicenseInquiryCode)) {
          switch((RegSys.NotifierType) e.Argument) {
            case RegSys.NotifierType.SERVICE:
              e.Result = this.LocalRegSys.ServiceNotifierUrl;
              break;
            case RegSys.NotifierType.UPGRADE:
              e.Result = this.LocalRegSys.UpgradeNotifierUrl;
              break;
            case RegSys.NotifierType.PLUGIN:
              e.Result = this.LocalRegSys.PluginNotifierUrl;
              break;
          }
        }
      } else {
        using(this.LocalRegSysJson = new RegSys4()) {
          try {
            switch((RegSys4.NotifierType) e.Argument) {
              case RegSys4.NotifierType.SERVICE:
                e.Result = this.LocalRegSysJson.GetServiceNotifier();
                break;
              case RegSys4.NotifierType.UPGRADE:
                e.Result = this.LocalRegSysJson.GetUpgradeNotifier();
                break;
              case RegSys4.NotifierType.PLUGIN:
                e.Result = this.LocalRegSysJson.GetPluginNotifier();
                break;
            }
          } catch(RegSys4Exception) {
            e.Result = "";
          }
        }
      }
    };

    bg.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e) {
      if(e == null) {
        return;
      }
      if(e.Error != null) {
        Trace.WriteLine(e.Error.Message);
      }

      // Reading Result when Error is set would throw, so Result is only read on success.
      string result = e.Error == null ? e.Result as string : null;

      if(!string.IsNullOrEmpty(result)) {
        if(result.StartsWith("") || result.StartsWith("")) {
          new NotifierHandler().Handle(result);
        } else {
          Trace.WriteLine(string.Format(""), "");
        }
      }
      // BackgroundWorker is no longer busy here, so the next queued request can start at once.
      if(this.notifierTypes.Count > 0) {
        bg.RunWorkerAsync((RegSys.NotifierType) notifierTypes.Dequeue());
      }
    };
  }

  /// <summary>
  /// Repeated calls while busy collapse into a single pending entry; when idle, the request starts
  /// straight away.
  /// </summary>
  public void notify(RegSys4.NotifierType type) {
    if(this.bg.IsBusy) {
      if(!this.notifierTypes.Contains(type)) {
        this.notifierTypes.Enqueue(type);
      }
      return;
    }
    this.bg.RunWorkerAsync(type);
  }

  public void notify(RegSys.NotifierType type) {
    if(this.bg.IsBusy) {
      if(!this.notifierTypes.Contains(type)) {
        this.notifierTypes.Enqueue(type);
      }
      return;
    }
    this.bg.RunWorkerAsync(type);
  }

  /// <summary>
  /// With EMRegSysModelVersion4, jobs build RegSys4 without arguments, so applicationId and
  /// licenseInquiryCode are not used; the method always returns true.
  /// </summary>
  public bool SetApplicationParamter(int applicationId, int licenseInquiryCode, EMREGSYSMODEL model) {
    this.ApplicationID = applicationId;
    this.LicenseInquiryCode = licenseInquiryCode;
    this.Model = model;
    return true;
  }

  /// <summary>
  /// Chooses the enum that matches Model, so the cast in DoWork fits the client it builds.
  /// </summary>
  public void DoPluginNotify() {
    if(this.Model == EMREGSYSMODEL.EMRegSysModelVersion4) {
      this.notify(RegSys4.NotifierType.PLUGIN);
    } else {
      this.notify(RegSys.NotifierType.PLUGIN);
    }
  }

  public void DoServiceNotify() {
    if(this.Model == EMREGSYSMODEL.EMRegSysModelVersion4) {
      this.notify(RegSys4.NotifierType.SERVICE);
    } else {
      this.notify(RegSys.NotifierType.SERVICE);
    }
  }

  public void DoUpgradeNotify() {
    if(this.Model == EMREGSYSMODEL.EMRegSysModelVersion4) {
      this.notify(RegSys4.NotifierType.UPGRADE);
    } else {
      this.notify(RegSys.NotifierType.UPGRADE);
    }
  }
}

}
}
