// Stands in for the game itself: prints the arguments the launcher passed, then runs until its
// standard input is closed (the launcher closes it or exits) or the process is killed.
Console.WriteLine($"Game started with {args.Length} arguments:");
foreach (var arg in args)
{
    Console.WriteLine(arg);
}

while (Console.ReadLine() is not null)
{
}

Console.WriteLine("Game closed");
