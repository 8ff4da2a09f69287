/*
 * Registers three Windows event log sources under the Application log, creating each only when it
 * is absent, then writes one information entry through each. The three blocks share no state, so
 * their order does not matter.
 */
using System.Diagnostics;

namespace PrepareLogger
{
  class Program
  {
    static void Main(string[] args)
    {
      // SMTP connector Logging
      string strSMTPEvent = @"soltalor SMTP Connector";
      string strSMTPlog = @"Application";

      // CreateEventSource throws when the source already exists, so this check lets the program
      // run again without failing.
      if (! EventLog.SourceExists(strSMTPEvent))
        EventLog.CreateEventSource(strSMTPEvent, strSMTPlog);
      // The entry comes after registration so it is logged under the source just prepared.
      EventLog.WriteEntry(strSMTPEvent, "soltalor SMTP Connector EventLog Source Prepared");

      // Campaign processor logging
      string strCPEvent = @"soltalor Campaign Processor";
      string strCPlog = @"Application";

      if (!EventLog.SourceExists(strCPEvent))
        EventLog.CreateEventSource(strCPEvent, strCPlog);
      EventLog.WriteEntry(strCPEvent, "soltalor Campaign Processor EvenLog Source Prepared");

      // Soltalor Audit Logging
      string strAuditEvent = @"soltalor Audit";
      string strAuditlog = @"Application";

      if (!EventLog.SourceExists(strAuditEvent))
        EventLog.CreateEventSource(strAuditEvent, strAuditlog);
      EventLog.WriteEntry(strAuditEvent, "soltalor Audit EventLog Source Prepared");
    }
  }
}
