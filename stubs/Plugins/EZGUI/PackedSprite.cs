// Stand-in for EZ GUI / SpriteManager 2's sprite chain between SpriteRoot and PackedSprite; the game uses nothing of its own from these.
public class SpriteBase : SpriteRoot { }
public class AutoSpriteBase : SpriteBase { }
public class PackedSprite : AutoSpriteBase { }
public class AutoSpriteControlBase : AutoSpriteBase { }
