Console.WriteLine("viewer example");
