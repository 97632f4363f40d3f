/*
 * Pools MovieClip instances that the prefab's MovieClipController provides by name. Pop reuses any
 * inactive pooled clip, or creates one rewound to frame 0, then activates it. Push deactivates a
 * clip and parks it far off-screen under ContentHelper's transform. Fill pre-creates count
 * inactive clips and stops early if the controller returns null; Clear pushes every pooled clip.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovieClipPoolHelper
{

  List<MovieClip> list;
  MovieClipController mcc;
  string name;

  public MovieClipPoolHelper(GameObject prefab, string name)
  {
    list = new List<MovieClip>();
    if (prefab != null)
    {
      mcc = prefab.GetComponent<MovieClipController>();
    }
    this.name = name;
  }

  public MovieClip Pop()
  {
    MovieClip mc = null;
    foreach (MovieClip mci in list)
    {
      if (!mci.gameObject.activeSelf)
      {
        mc = mci;
        break;
      }
    }
    if (mc == null)
    {
      mc = mcc.GetMovieClip(name);
      mc.GotoAndStop(0);
      list.Add(mc);
    }
    mc.gameObject.SetActive(true);
    return mc;
  }

  public void Push(MovieClip item)
  {
    // The clip stays in list, and being inactive is what marks it free for Pop.
    item.gameObject.SetActive(false);
    item.transform.parent = ContentHelper.instance.transform;
    item.transform.position = new Vector3(10000, 10000, 0);
  }

  public void Fill(int count)
  {

    MovieClip mc = null;
    for (int i = 0; i < count; i++)
    {

      mc = mcc.GetMovieClip(name);
      if (mc == null)
        return;
      mc.GotoAndStop(0);
      mc.gameObject.SetActive(false);
      mc.transform.parent = ContentHelper.instance.transform;
      mc.transform.position = new Vector3(10000, 10000, 0);
      list.Add(mc);

    }
  }

  public void Clear()
  {

    foreach (MovieClip mc in list)
    {
      Push(mc);
    }
  }

}
