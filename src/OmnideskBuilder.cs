/*
 * Fluent builder for Omnidesk: each setter stores one value and returns the same builder so calls
 * chain. An implicit conversion creates a new Omnidesk from the current values each time it is
 * used. Values never set pass through as null, and a later call to a setter overwrites the earlier
 * value.
 */
using UnityEngine;

public class OmnideskBuilder {

  private string _locale, _platformID, _platform, _project, _device, _build;

  public OmnideskBuilder SetLocale(string locale){
    _locale = locale;
    return this;
  }

  public OmnideskBuilder SetPlatformID(string id){
    _platformID = id;
    return this;
  }

  public OmnideskBuilder SetPlatform(string platform){
    _platform = platform;
    return this;
  }

  public OmnideskBuilder SetProjectName(string name){
    _project = name;
    return this;
  }

  public OmnideskBuilder SetDevice(string deviceModel){
    _device = deviceModel;
    return this;
  }

  public OmnideskBuilder SetBuild(string buildVersion){
    _build = buildVersion;
    return this;
  }

  public static implicit operator Omnidesk(OmnideskBuilder builder){
    return new Omnidesk(builder._locale, builder._platformID, builder._platform, builder._project, builder._device, builder._build);
  }
}
