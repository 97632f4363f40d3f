/*
 * Holds support-request parameters that are fixed in the constructor. GetRequestURL appends them
 * in a set order as query parameters to a fixed support address, then adds mobile=1. Values are
 * inserted as they are, and a null value becomes an empty parameter.
 */
using UnityEngine;

public class Omnidesk  {
  public string Locale {get;private set;}
  public string PlatformID {get;private set;}
  public string Platform {get;private set;}
  public string Project {get;private set;}
  public string Device {get;private set;}
  public string Build {get;private set;}

  public Omnidesk(string locale, string platformID, string platform, string project, string device, string build) {
    Locale = locale;
    PlatformID = platformID;
    Platform = platform;
    Project = project;
    Device = device;
    Build = build;
  }

  public string GetRequestURL(){
    string request = "https://site.garmerel.com/site/support.index/?locale="   + Locale +
      "&platformId=" + PlatformID +
      "&platform="   + Platform +
      "&project="    + Project +
      "&device="     + Device +
      "&build="      + Build +
      "&mobile=1";
    return request;
  }


}
