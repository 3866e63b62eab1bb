/*
 * Holds the single current Player, which LoadPlayerLocally creates on first use before
 * deserializing into it. The save, cloud save and cloud load calls forward to that Player, so they
 * need a local load first, since CurrentPlayer is null until then. Sign-in is requested only when
 * Google Play reports no authenticated user.
 */
using UnityEngine;
using Titan.Serialization;

namespace Titan.Managers
{
  public class PlayerManager
  {
    public PlayerManager ()
    {
    }
    
    public static PlayerManager Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new PlayerManager ();
        }
        return instance;
      }
    }

    public Player CurrentPlayer
    {
      get
      {
        return currentPlayer;
      }
    }

    public void SavePlayer(BinarySerializer bs)
    {
      currentPlayer.Save(bs);
    }

    public void SavePlayerToCloud(BinarySerializer bs)
    {
      currentPlayer.SaveOnCloud(bs);
    }

    public void GooglePlaySignIn(bool silent)
    {
      if (!GooglePlayManager.Instance.IsUserAuthenticated())
      {
        GooglePlayManager.Instance.SignIn(OnGooglePlaySignInCallback, silent);
      }
    }

    public void LoadPlayerLocally(BinarySerializer bs)
    {
      // An existing Player is reused, so a later load overwrites it in place instead of replacing
      // the reference.
      if (currentPlayer == null)
      {
        currentPlayer = new Player();
      }
      bs.Deserialize(currentPlayer);
    }

    public void LoadPlayerFromCloud()
    {
      currentPlayer.LoadFromCloud();
    }

    private void OnGooglePlaySignInCallback(bool success)
    {

    }

    private Player currentPlayer;

    private static PlayerManager instance = null;
  }
}
