public enum state { weekly, global }
