/*
 * Demonstrates COM+ services on ServicedComponent classes: Clienti is pooled, Fornitori is
 * transactional, and Prodotti is both. Each logs its constructor, Activate, Deactivate, finalizer
 * and method calls to the console. The PoolingDemo methods create instances, call both methods,
 * then release them, so the log order shows when COM+ builds, activates, deactivates, reuses or
 * finalizes an object. Main runs only ObjectPooling, then waits for Enter.
 */
using System;
using System.EnterpriseServices;

namespace EntServCS {
    public class PoolingDemo {
        public static void Main() {
            ObjectPooling();
            // Waits for Enter before the process ends, so the logged lines stay visible.
            Console.ReadLine();
        }
        public static void ObjectPooling() {
            Clienti c = new Clienti();
            c.AltroMetodo(); c.UnMetodo();
            // verifica rilascio CLIENTI...
            c.Dispose();
            // Dispose on the previous line deactivates the pooled Clienti, and because CanBePooled
            // returns true it goes back to the pool. Clearing the reference only leaves the
            // wrapper to the GC.
            c = null;
            Console.WriteLine();
            /* il rilascio dell'intera classe è responsabilità del GC...*/
            Clienti c1 = new Clienti();
            // This instance may come from the pool, so a reuse shows as an activation with no new
            // "Creazione Clienti" line.
            c1.AltroMetodo(); c1.UnMetodo();
            // verifica rilascio CLIENTI...
            c1.Dispose();
            c1 = null;
        }
        public static void JITA() {
            // Fornitori carries Transaction, which brings just-in-time activation: each call ends
            // in SetComplete, so COM+ deactivates the object after the call and activates it again
            // for the next one.
            Fornitori f = new Fornitori();
            f.AltroMetodo(); f.UnMetodo();
            // verifica rilascio FORNITORI...
            f = null;
            Console.WriteLine();
            
            f = new Fornitori();
            f.AltroMetodo(); f.UnMetodo();
            // verifica rilascio FORNITORI...
            f = null;
        }
        public static void JITAPool() {
            // Pooling plus JIT activation: after each SetComplete the deactivated instance goes
            // back to the pool instead of being destroyed.
            Prodotti p = new Prodotti();
            p.AltroMetodo(); p.UnMetodo();
            // verifica rilascio PRODOTTI...
            p = null;
            Console.WriteLine();
            // JIT + Pool...
            Prodotti p1 = new Prodotti();
            p1.AltroMetodo(); p1.UnMetodo();
            // verifica rilascio PRODOTTI...
            p1 = null;
        }
        public static void JITAPool2() {
            // Eight references stay below the pool maximum of 10 declared on Prodotti. Instances
            // deactivated between calls can be reused for later elements.
            int max = 8;
            int i;
            Prodotti[] pr = new Prodotti[max];
            // creazione max prodotti di JITA con Pooling
            for (i = 0; i < max; i++) pr[i] = new Prodotti();
            // utilizzo prodotti attivati...
            for (i = 0; i < max; i++) {
                pr[i].AltroMetodo();
                pr[i].UnMetodo();
            }
            // rilascio dei prodotti creati...
            for (i = 0; i < max; i++) pr[i] = null;
        }
    }
    /// <summary>
    /// Prima componente utilizzata per l'elaborazione via Componente.
    /// Ottimizzato per l'utilizzo via pooling delle istanze...
    /// </summary>
    [ObjectPooling(true, 5, 10)]
    public class Clienti : ServicedComponent {
        /// <summary>
        /// Runs only when COM+ builds a new instance, not when a pooled one is reused.
        /// </summary>
        public Clienti() { Console.WriteLine("Creazione Clienti"); }
        /// <summary>
        /// Runs only when the GC collects the object, which pooling postpones while the instance
        /// sits in the pool.
        /// </summary>
        ~Clienti() {
            Console.WriteLine("Clienti - Finalizzazione in corso...");
        }
        /// <summary>
        /// COM+ calls this each time an instance is handed out, including reused pooled ones.
        /// </summary>
        protected override void Activate() {
            Console.WriteLine("Clienti - Attivazione in corso...");
        }
        protected override void Deactivate() {
            Console.WriteLine("Clienti - Disattivazione in corso...");
        }
        // verifica istanze da attivare...
        protected override bool CanBePooled() {
            // True lets every deactivated Clienti return to the pool; false would make COM+
            // discard it.
            return (true);
        }
        public void UnMetodo() {
            Console.WriteLine("Clienti - UnMetodo()");
        }
        public void AltroMetodo() {
            Console.WriteLine("Clienti - AltroMetodo()");
        }
    }
    /// <summary>
    /// Seconda componente utilizzata per l'elaborazione via Componente.
    /// Ottimizzato  per l'utilizzo via TRANSACTION ATTRIBUTE delle istanze.
    /// </summary>
    [Transaction()]
    public class Fornitori : ServicedComponent {
        public Fornitori() { Console.WriteLine("Fornitori - Creazione Fornitori"); }
        ~Fornitori() {
            Console.WriteLine("Fornitori - Finalizzazione in corso...");
        }
        protected override void Activate() {
            Console.WriteLine("Fornitori - Attivazione in corso...");
        }
        protected override void Deactivate() {
            Console.WriteLine("Fornitori - Disattivazione in corso...");
        }
        public void UnMetodo() {
            try {
                Console.WriteLine("Fornitori - UnMetodo()");
                // Marks the work consistent and done, so on return COM+ deactivates the object and
                // the transaction can commit.
                ContextUtil.SetComplete();
            }
            catch {
                // SetAbort dooms the transaction, and the exception is swallowed, so the caller
                // sees no error.
                ContextUtil.SetAbort();
            }
        }

        public void AltroMetodo() {
            try {
                Console.WriteLine("Fornitori - AltroMetodo()");
                ContextUtil.SetComplete();
            }
            catch {
                ContextUtil.SetAbort();
            }
        }
    }
    /// <summary>
    /// Terza componente utilizzata per l'elaborazione via Componente.
    /// Ottimizzata per l'utilizzo via pooling e Transaction delle istanze...
    /// </summary>
    [ObjectPooling(true, 5, 10)]
    [Transaction()]
    public class Prodotti : ServicedComponent {
        public Prodotti() { Console.WriteLine("Prodotti - Creazione Prodotti"); }
        ~Prodotti() {
            Console.WriteLine("Prodotti - Finalizzazione in corso...");
        }
        protected override void Activate() {
            Console.WriteLine("Prodotti - Attivazione in corso...");
        }
        protected override void Deactivate() {
            Console.WriteLine("Prodotti - Disattivazione in corso...");
        }
        // verifica istanze da attivare...
        protected override bool CanBePooled() {
            // With JIT activation this is asked after every completed call, so instances cycle
            // through the pool between calls.
            return (true);
        }

        public void UnMetodo() {
            try {
                Console.WriteLine("Prodotti - UnMetodo()");
                ContextUtil.SetComplete();
            }
            catch {
                ContextUtil.SetAbort();
            }
        }

        public void AltroMetodo() {
            try {
                Console.WriteLine("Prodotti - AltroMetodo()");
                ContextUtil.SetComplete();
            }
            catch {
                ContextUtil.SetAbort();
            }
        }
    }
}
