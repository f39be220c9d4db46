using System;
using System.IO;
using System.Linq;
using Xunit;

namespace EntServCS.Tests {
    /// <summary>
    /// The COM+ pools live as long as the test process and Console is one for all, so these tests
    /// stay in one class and expect only what holds whatever ran before them.
    /// </summary>
    public class PoolingDemoTests {
        const string Disattivazione = "Prodotti - Disattivazione in corso...";
        const string Attivazione = "Prodotti - Attivazione in corso...";

        // The lines that the job prints, without the finalizers' lines, which come at any time.
        static string[] Trace(Action job) {
            TextWriter console = Console.Out;
            StringWriter trace = new StringWriter();
            Console.SetOut(trace);
            try {
                job();
            }
            finally {
                Console.SetOut(console);
            }
            return trace.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None)
                .Where(line => !line.EndsWith("Finalizzazione in corso...")).ToArray();
        }

        [Fact]
        public void MainReleasesTheFirstClientiToThePoolThatServesTheSecond() {
            Console.SetIn(new StringReader(Environment.NewLine));
            string[] clienti = {
                "Clienti - Attivazione in corso...", "Clienti - AltroMetodo()",
                "Clienti - UnMetodo()", "Clienti - Disattivazione in corso..."
            };
            Assert.Equal(new[] { "Creazione Clienti" }.Concat(clienti).Concat(new[] { "" })
                    .Concat(clienti).Concat(new[] { "" }),
                Trace(PoolingDemo.Main));
        }

        [Fact]
        public void JITADeactivatesFornitoriAfterEachCall() {
            string[] fornitori = {
                "Fornitori - Creazione Fornitori", "Fornitori - Attivazione in corso...",
                "Fornitori - AltroMetodo()", "Fornitori - Disattivazione in corso...",
                "Fornitori - Creazione Fornitori", "Fornitori - Attivazione in corso...",
                "Fornitori - UnMetodo()", "Fornitori - Disattivazione in corso..."
            };
            Assert.Equal(fornitori.Concat(new[] { "" }).Concat(fornitori).Concat(new[] { "" }),
                Trace(PoolingDemo.JITA));
        }

        [Fact]
        public void JITAPoolServesTheCallAfterADeactivationFromThePool() {
            string[] prodotti = {
                Attivazione, "Prodotti - AltroMetodo()", Disattivazione,
                Attivazione, "Prodotti - UnMetodo()", Disattivazione
            };
            // Only the first Prodotti may be constructed: the pool is empty when no test ran before.
            Assert.Equal(prodotti.Concat(new[] { "" }).Concat(prodotti).Concat(new[] { "" }),
                Trace(PoolingDemo.JITAPool).SkipWhile(line => line == "Prodotti - Creazione Prodotti"));
        }

        [Fact]
        public void JITAPool2DeactivatesEachOfEightProdottiAfterEachCall() {
            string[] calls = {
                "Prodotti - AltroMetodo()", Disattivazione,
                Attivazione, "Prodotti - UnMetodo()", Disattivazione
            };
            Assert.Equal(Enumerable.Repeat(Attivazione, 8)
                    .Concat(Enumerable.Range(0, 8).SelectMany(i => calls)).Concat(new[] { "" }),
                Trace(PoolingDemo.JITAPool2).Where(line => line != "Prodotti - Creazione Prodotti"));
        }
    }
}
