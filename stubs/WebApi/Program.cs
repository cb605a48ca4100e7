namespace TalteLio.WebApi { static class Program { static void Main(string[] args) { } } }
