using UnityEngine;

// Because we may not want to have a specific class per prefab, we are going to make one class that can represent all of our tile prefab options
public class BackgroundTile : PackedSprite {

  public string[] connectablePieceNames;
  public int maxLoadInstancesPerLayer = -1;
  
  /// <summary>
  /// Returns null for an empty list. The integer Random.Range excludes its upper bound, so the
  /// index is always valid.
  /// </summary>
  public string GetRandomConnectablePieceName() {
    string result = null;
    if (connectablePieceNames.Length > 0) {
      result = connectablePieceNames[Random.Range(0, connectablePieceNames.Length)];
    }

    return result;
  }

}
