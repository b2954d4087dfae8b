namespace MailSystem.Shared {
   /// <summary>
   /// Platform a mail was sent for, kept in the mail's JSON as its integer value. The client only
   /// reads the value and writes it back; it names no platform.
   /// </summary>
   public enum Platform {
   }
}
