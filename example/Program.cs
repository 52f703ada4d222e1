// Starts the plugin as the game does and prints its log. The settings go to config/ beside the program.
ChallengingUnlocks.Example.Host.Start(Path.Combine(AppContext.BaseDirectory, "config"));
