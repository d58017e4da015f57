/*
 * Contract for objects that sync their data for a named scene.
 */
using New.PokerUtil;
using System;

public interface ISyncData
{
    void SyncData(String strSceneName);
}
