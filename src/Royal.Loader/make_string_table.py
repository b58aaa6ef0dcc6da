#!/usr/bin/env python3
"""Makes the bDTEm resource that StringTable reads, from the text list beside it.

Usage: make_string_table.py StringTable.txt OUTPUT

The list has one string a line: its id, a tab and the string, with \\r, \\n, \\t and \\\\
escaped; lines that start with # and empty lines are passed over. The resource is one
stored Inflater block (final flag and block type 2, then the length XOR 8806 as 16 bits
little-endian) of BinaryWriter strings; the string for id N starts at byte (N ^ 9822) - 47
and the bytes no id asks for are empty strings. It fails when a string does not fit
before the next one.
"""
import re
import sys

ESCAPES = {"\\r": "\r", "\\n": "\n", "\\t": "\t", "\\\\": "\\"}


def encode(text):
    data = text.encode("utf-8")
    length, prefix = len(data), bytearray()
    while length >= 0x80:
        prefix.append(length & 0x7F | 0x80)
        length >>= 7
    prefix.append(length)
    return bytes(prefix) + data


def main(source, target):
    strings = {}
    with open(source, encoding="utf-8") as lines:
        for line in lines.read().splitlines():
            if not line or line.startswith("#"):
                continue
            key, text = line.split("\t", 1)
            position = (int(key) ^ 9822) - 47
            if position < 0 or position in strings:
                sys.exit(f"string {key}: no free position for it")
            strings[position] = (key, encode(re.sub(r"\\[rnt\\]", lambda m: ESCAPES[m.group()], text)))
    body, last = bytearray(), None
    for position in sorted(strings):
        if position < len(body):
            sys.exit(f"string {last} does not fit before string {strings[position][0]}")
        body += bytes(position - len(body))
        last, data = strings[position]
        body += data
    if len(body) > 0xFFFF:
        sys.exit("the strings do not fit in one block")
    with open(target, "wb") as output:
        output.write(bytes([1 | 2 << 1]) + (len(body) ^ 8806).to_bytes(2, "little") + body)


if __name__ == "__main__":
    main(*sys.argv[1:])
